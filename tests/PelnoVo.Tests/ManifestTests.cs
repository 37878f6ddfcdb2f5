/*
 * Drives the app through a Session by typed commands and checks the screen text that comes back
 * and the driver's record on the carrier server. The tests cover the manifest list, starting and
 * ending a manifest, and work done while the server is stopped. Each test builds its own Session
 * in a using block. Screens are matched as plain text with \n between lines, as the screens show:
 * '#N' list rows, '!!' alerts, bracketed entries and parenthesised buttons. The offline tests stop
 * and restart the server partway through, and two of them also read the app's local app.db3.
 */
using System.IO;
using System.Linq;
using PelnoVo.Classes;
using SQLite;
using Xunit;

namespace PelnoVo.Tests
{
    public class ManifestTests
    {
        /// <summary>
        /// Gives the status of the manifest with that id, or null when the driver lists no such
        /// manifest; the end tests read that null as the manifest having left the list.
        /// </summary>
        static string Manifest(Newtonsoft.Json.Linq.JObject driver, int id) =>
            (string)driver["Manifests"].FirstOrDefault(m => (int)m["ManifestID"] == id)?["ManifestStatus"];

        [Fact]
        public void HomeListsTheManifestsAndPullReloadsThem()
        {
            using var s = new Session();
            string screen = s.SignOn();
            // Each row reads '#row code  -  status / description / Stops:  count', with two spaces
            // around the dash and after 'Stops:'.
            Assert.Contains("#1 M-1001  -  Dispatched / Chicago to Dallas / Stops:  2\n#2 M-1002  -  Started / Gary shuttle / Stops:  1", screen);
            // An empty body copies no fields, but the server's manifeststart handler still sets
            // ManifestStatus to Started, so only the pull can explain the changed row.
            s.ServerPut("manifeststart/v2/1001", "{}");
            Assert.Contains("#1 M-1001  -  Started", s.Do("pull"));
        }

        [Fact]
        public void APullWithoutTheServerKeepsTheListUntilItIsBack()
        {
            using var s = new Session();
            s.SignOn();
            s.Server.Stop();
            // With the server stopped, the pull raises an alert, and answering it must leave the
            // list that was already shown.
            string screen = s.Do("pull");
            Assert.Contains("!! Network is unavailable", screen);
            Assert.Contains("#2 M-1002", s.Do("answer OK"));
            s.StartServer();
            s.ServerPut("manifeststart/v2/1001", "{}");
            screen = s.Do("pull");
            Assert.Contains("!! Reconnected", screen);
            Assert.Contains("#1 M-1001  -  Started", s.Do("answer OK"));
        }

        [Fact]
        public void ADriverWithoutManifestsIsToldSo()
        {
            using var s = new Session();
            Assert.Contains("!! No Manifests: No Manifests at this time, check again later.", s.SignOn(driver: "102", password: "truck102"));
        }

        [Fact]
        public void StartManifestUploadsTheStartAndOpensTheStops()
        {
            using var s = new Session();
            s.SignOn();
            string screen = s.Do("row 1");
            Assert.Contains("M-1001 Dispatched\nChicago to Dallas\n(Manifest Stops)\nStop Count:  2\nTractor No:  [T-1001]", screen);
            screen = s.Do("type Begin Odometer = 1500", "type Comment = it's cold", "tap Start Manifest");
            Assert.Contains("== Stops ==\n#1 1  -  PICK", screen);
            var started = s.ServerDriver()["Manifests"][0];
            Assert.Equal("Started", (string)started["ManifestStatus"]);
            Assert.Equal(1500, (int)started["BegOdom"]);
            // The apostrophe typed in the comment reaches the server as a backtick: 'it's cold' is
            // stored as 'it`s cold'.
            Assert.Equal("it`s cold", (string)started["CheckComment"]);
            Assert.Contains("(End Manifest)", s.Do("back"));
        }

        [Fact]
        public void EndManifestRefusesWhileOrdersWait()
        {
            using var s = new Session();
            s.SignOn();
            // The End Odometer is typed, so the refusal can only come from the two orders still
            // waiting on this manifest's stops.
            s.Do("row 1", "type Begin Odometer = 1500", "tap Start Manifest", "back", "type End Odometer = 1600");
            Assert.Contains("!! TORSAREX Driver Mobile: You have 2 orders to be updated before ending your manifest", s.Do("tap End Manifest"));
            Assert.Equal("Started", Manifest(s.ServerDriver(), 1001));
        }

        [Fact]
        public void EndManifestRefusesAMissingOdometer()
        {
            using var s = new Session();
            s.SignOn();
            Assert.Contains("!! TORSAREX Driver Mobile: You have not entered your ending Hub or Odometer mileage", s.Do("row 2", "tap End Manifest"));
            // An entry typed and cleared again is missing too.
            Assert.Contains("!! TORSAREX Driver Mobile: You have not entered your ending Hub or Odometer mileage", s.Do("answer info", "type End Odometer = 1300", "type End Odometer = ", "tap End Manifest"));
        }

        [Fact]
        public void EndManifestRefusesAnOdometerBelowTheStart()
        {
            using var s = new Session();
            s.SignOn();
            // 1100 is refused here and 1300 is accepted in the next test, so the beginning mileage
            // of M-1002 lies at or above 1100 and below 1300.
            Assert.Contains("!! TORSAREX Driver Mobile: Ending Hub or Odometer mileage must be greater than Beginning", s.Do("row 2", "type End Odometer = 1100", "tap End Manifest"));
            Assert.Equal("Started", Manifest(s.ServerDriver(), 1002));
        }

        [Fact]
        public void EndManifestUploadsTheEndAndGoesBack()
        {
            using var s = new Session();
            s.SignOn();
            // M-1002 is already Started, so a valid end odometer is all it needs.
            string screen = s.Do("row 2", "type End Odometer = 1300", "tap End Manifest");
            Assert.Contains("== Home ==\n#1 M-1001", screen);
            Assert.DoesNotContain("M-1002", screen);
            Assert.Null(Manifest(s.ServerDriver(), 1002));
        }

        [Fact]
        public void AStartMadeOfflineIsSentWhenTheNetworkIsBack()
        {
            using var s = new Session();
            s.SignOn();
            s.Do("row 1", "type Begin Odometer = 1500");
            s.Server.Stop();
            string screen = s.Do("tap Start Manifest");
            Assert.Contains("== Manifest ==", screen);
            Assert.Contains("!! Network is unavailable", screen);
            // The unsent start waits in the app's own app.db3 as the single ManifestStart row,
            // holding the odometer that was typed.
            using (var db = new SQLiteConnection(Path.Combine(s.Folder, "app.db3")))
                Assert.Equal(1500, db.Table<ManifestStart>().Single().BegOdom);

            // Sent from the other manifest's stops: the list kept while the server is away shows the
            // start on the manifest it was made for.
            s.Do("answer OK", "back", "answer OK");
            s.StartServer();
            screen = s.Do("row 2", "tap Manifest Stops");
            Assert.Contains("== Stops ==", screen);
            Assert.Contains("!! Reconnected", screen);
            // Opening M-1002's stops with the server back is enough to send the start kept for
            // M-1001.
            Assert.Equal("Started", Manifest(s.ServerDriver(), 1001));
            using (var db = new SQLiteConnection(Path.Combine(s.Folder, "app.db3")))
                Assert.Equal(0, db.Table<ManifestStart>().Count());
            s.Do("answer OK");
            // With the server stopped again, Home comes from the list the app kept, and that list
            // must now carry the Started status.
            s.Server.Stop();
            Assert.Contains("M-1001  -  Started", s.Do("back", "back", "answer OK"));
        }

        [Fact]
        public void AnEndMadeOfflineLeavesTheListWhenItIsSent()
        {
            using var s = new Session();
            s.SignOn();
            s.Server.Stop();
            Assert.Contains("!! Network is unavailable", s.Do("row 2", "type End Odometer = 1300", "tap End Manifest"));
            s.Do("answer OK", "back", "answer OK");
            s.StartServer();
            // Opening M-1001's stops with the server back sends the end that was made for M-1002.
            s.Do("row 1", "tap Manifest Stops", "answer OK");
            Assert.Null(Manifest(s.ServerDriver(), 1002));
            s.Server.Stop();
            // With the server stopped again, Home shows the kept list, from which the sent end has
            // removed M-1002.
            string screen = s.Do("back", "back", "answer OK");
            Assert.Contains("#1 M-1001", screen);
            Assert.DoesNotContain("M-1002", screen);
        }
    }
}
