/*
 * Drives the app through its sign-on, register, terms, FAQ and tab screens by feeding a Session
 * scripted steps and checking the screen text that comes back. Every test builds its own Session
 * and disposes it with using, so no sign-on state carries from one test to the next. A step that
 * raises a dialog must be answered before the screen behind it shows again. Some tests reach past
 * the screen to stop and restart the server, or to rewrite the local SQLite store, to show how a
 * saved carrier lookup and a missing network change what sign-on shows.
 */
using Xunit;

namespace PelnoVo.Tests
{
    public class SignOnTests
    {
        /// <summary>Driver 103 on Register with the terms agreed, the password "fresh1" and the confirmation given.</summary>
        static void Register(Session s, string controlNo, string confirm) =>
            s.Do("tap Register", "type Company Code = acme", "type Driver ID = 103", "type Control Number = " + controlNo,
                "type Password = fresh1", "type Confirm Password = " + confirm, "switch I agree with the on");

        [Fact]
        public void SignOnOpensTheTabsWithTheDriversManifests()
        {
            using var s = new Session();
            // SignOn with no arguments uses its default company, driver and password. The tab bar
            // brackets the current tab, so a successful sign-on lands on Home.
            string screen = s.SignOn();
            Assert.Contains("Tabs: [Home] Driver Refresh Log Off", screen);
            Assert.Contains("#1 M-1001  -  Dispatched / Chicago to Dallas / Stops:  2", screen);
        }

        [Fact]
        public void RememberMeRestoresTheDriverAfterLogOff()
        {
            using var s = new Session();
            // Remember me is switched on before Sign On is tapped, so the driver ID and password
            // are still filled in when the sign-on screen comes back.
            s.Do("type Company Code = acme", "type Driver ID = 101", "type Password = truck101", "switch Remember me on", "tap Sign On");
            string screen = s.Do("tab Log Off");
            Assert.Contains("== Sign On ==", screen);
            Assert.Contains("Driver ID: [101]", screen);
            // The kept password is masked one star per character: truck101 has eight characters,
            // so it shows eight stars.
            Assert.Contains("Password: [********]", screen);
            Assert.Contains("Remember me <on>", screen);
            // Tapping Sign On with only the remembered fields shows that the real password was
            // kept, not just its mask.
            Assert.Contains("Tabs:", s.Do("tap Sign On"));
        }

        [Fact]
        public void RegisterSetsThePasswordThatSignsOn()
        {
            using var s = new Session();
            // The server accepts control number 7733 for driver 103, while 1111 in the refused
            // test is turned down.
            Register(s, "7733", "fresh1");
            Assert.Contains("!! Registered", s.Do("tap Register"));
            // The Registered notice must be dismissed before the sign-on screen shows.
            Assert.Contains("== Sign On ==", s.Do("answer OK"));
            // Signing on with the password just set shows that registration changed the driver's
            // password on the server.
            Assert.Contains("Tabs:", s.SignOn(driver: "103", password: "fresh1"));
        }

        [Fact]
        public void TermsOpenFromRegisterAndCancelGoesBack()
        {
            using var s = new Session();
            // Several steps in one Do run in order, and only the last screen is returned.
            Assert.Contains("PLEASE READ THESE TERMS OF USE", s.Do("tap Register", "tap Terms and Conditions"));
            // Going back from the terms returns to Register, not to Sign On.
            Assert.Contains("== Register ==", s.Do("back"));
            Assert.Contains("== Sign On ==", s.Do("tap Cancel"));
        }

        [Fact]
        public void FaqHandsItsAddressToThePhone()
        {
            using var s = new Session();
            // The Opened line is how the session reports an address handed to the phone.
            Assert.Contains("Opened: https://secure.welberio.example/kb/afmmain.aspx?faqid=103", s.Do("tap FAQ"));
        }

        [Fact]
        public void DriverTabShowsTheDriverAndTheVersion()
        {
            using var s = new Session();
            s.SignOn();
            string screen = s.Do("tab Driver");
            Assert.Contains("Dana Driver\n101 Depot Road\nChicago IL 60601\n555-0101\ndana@example.com", screen);
            Assert.Contains("Version 1.0.0", screen);
            // The Driver tab offers the same FAQ address as the sign-on screen.
            Assert.Contains("Opened: https://secure.welberio.example/kb/afmmain.aspx?faqid=103", s.Do("tap FAQ"));
        }

        [Fact]
        public void RefreshRebuildsTheTabs()
        {
            using var s = new Session();
            s.SignOn();
            // Leaving Home first shows that Refresh rebuilds the tab bar with Home selected and
            // the first manifest listed, rather than redrawing the tab that was open.
            s.Do("tab Driver");
            Assert.Contains("Tabs: [Home] Driver Refresh Log Off\n== Home ==\n#1 M-1001", s.Do("tab Refresh"));
        }

        [Fact]
        public void LogOffGoesBackToSignOn()
        {
            using var s = new Session();
            s.SignOn();
            string screen = s.Do("tab Log Off");
            Assert.StartsWith("== Sign On ==", screen);
            // Log off keeps the company code but clears the password, because Remember me was left
            // off.
            Assert.Contains("Company Code: [acme]", screen);
            Assert.Contains("Password: []", screen);
        }

        [Fact]
        public void TheCarrierLookupIsKeptThreeDays()
        {
            using var s = new Session();
            s.SignOn();
            s.Do("tab Log Off");
            // A new server answers held for every carrier; a lookup kept from today is not asked again.
            s.Server.Stop();
            s.StartServer();
            // Sign-on still succeeds against the new server, because the lookup saved at the first
            // sign-on is still fresh.
            Assert.Contains("Tabs:", s.Do("type Driver ID = 101", "type Password = truck101", "tap Sign On"));
            s.Do("tab Log Off");
            // Moving LastCreditCheck in the localstorage table three days back makes the saved
            // lookup stale, so the next sign-on asks the new server and gets the warning.
            using (var db = new SQLite.SQLiteConnection(System.IO.Path.Combine(s.Folder, "app.db3")))
                db.Execute("UPDATE localstorage SET Value = ? WHERE Key = ?", System.DateTime.Now.AddDays(-3).ToString(), "LastCreditCheck");
            Assert.Contains("!! Warning: App is unavailable", s.Do("type Driver ID = 101", "type Password = truck101", "tap Sign On"));
        }

        [Fact]
        public void AWrongPasswordShowsTheServersMessage()
        {
            using var s = new Session();
            // The text after "Unable to Sign On:" is the server's own message.
            Assert.Contains("!! Unable to Sign On: The Driver ID or password is incorrect.", s.SignOn(password: "nope"));
            Assert.Contains("== Sign On ==", s.Do("answer OK"));
        }

        [Fact]
        public void AHeldCarrierIsUnavailableAfterARestartToo()
        {
            // With paid set to false, sign-on ends in the unavailable warning.
            using var s = new Session(paid: false);
            Assert.Contains("!! Warning: App is unavailable", s.SignOn());
            // The warning comes back after a restart, so the refusal is not held only in memory.
            s.Restart();
            Assert.Contains("!! Warning: App is unavailable", s.SignOn());
        }

        [Fact]
        public void AnUnknownCompanyCodeIsUnavailable()
        {
            using var s = new Session();
            // An unknown company code gets the same warning as a held carrier.
            Assert.Contains("!! Warning: App is unavailable", s.SignOn(code: "nobody"));
        }

        [Fact]
        public void NoServerMeansNoNetwork()
        {
            using var s = new Session();
            s.Server.Stop();
            string screen = s.SignOn();
            // Without a server, the network dialog comes first and the unavailable warning only
            // after it is answered.
            Assert.Contains("!! Network is unavailable", screen);
            Assert.Contains("!! Warning: App is unavailable", s.Do("answer OK"));
        }

        [Fact]
        public void RegisterChecksThePasswordsAndTheTerms()
        {
            using var s = new Session();
            Register(s, "7733", "fresh2");
            // Local checks run in order: the password match is tested before the terms switch, so
            // each error shows only once the one before it is cleared.
            Assert.Contains("!! Error: Passwords do not match.", s.Do("tap Register"));
            s.Do("answer OK", "type Confirm Password = fresh1", "switch I agree with the off");
            Assert.Contains("!! Error: Please agree to the Terms and Conditions.", s.Do("tap Register"));
        }

        [Fact]
        public void ARefusedRegistrationShowsTheServersReason()
        {
            using var s = new Session();
            Register(s, "1111", "fresh1");
            // The reason after "Unable to Register:" comes from the server, and answering OK
            // leaves the form on Register so it can be corrected.
            Assert.Contains("!! Unable to Register: The Driver ID and Control Number do not match.", s.Do("tap Register"));
            Assert.Contains("== Register ==", s.Do("answer OK"));
        }
    }
}
