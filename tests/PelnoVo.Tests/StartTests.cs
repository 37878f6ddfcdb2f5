/*
 * Checks what the app shows when it starts again. The sign-on screen keeps the last company code
 * but not the driver ID. The logo comes from the carrier's saved address, or from an embedded
 * default image.
 */
using Xunit;

namespace PelnoVo.Tests
{
    public class StartTests
    {
        [Fact]
        public void OpensOnSignOnWithTheSavedCompanyCodeAndTheDefaultLogo()
        {
            using var s = new Session();
            Assert.Contains("Tabs:", s.SignOn());
            s.Restart();
            string screen = s.Phone.Screen;
            Assert.Contains("== Sign On ==", screen);
            Assert.Contains("Company Code: [acme]", screen);
            Assert.Contains("Driver ID: []", screen);
            Assert.Contains("[image: embedded, 70 bytes]", screen);
        }

        [Fact]
        public void TheCarriersSavedLogoAddressIsShown()
        {
            using var s = new Session();
            s.SignOn("bolt", "201", "truck201");
            s.Restart();
            // The logo sits directly above Company Code. A carrier with a saved address shows that
            // address instead of the embedded image.
            Assert.Contains("[image: https://bolt.example/logo.png]\nCompany Code: [bolt]", s.Phone.Screen);
        }

        [Fact]
        public void SignOnWithAnEmptyFieldIsRefused()
        {
            using var s = new Session();
            string screen = s.SignOn(password: "");
            // An empty password is refused with Invalid Login, not with the server's
            // wrong-password message.
            Assert.Contains("!! Error: Invalid Login", screen);
            Assert.Contains("== Sign On ==", s.Do("answer OK"));
        }
    }
}
