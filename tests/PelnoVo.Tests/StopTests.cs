/*
 * Drives the stop list and stop detail screens of the first manifest, checking both the screen
 * text and the stop records the test server keeps. AtStops signs on and opens the first manifest's
 * stops, and each test disposes the returned Session with using. Stop reads a stop back from the
 * server's driver JSON by StopID, so every accept, decline and update can be checked where it
 * landed.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PelnoVo.Tests
{
    public class StopTests
    {
        /// <summary>
        /// Flattens the Stops of every manifest into one sequence. Single throws if the StopID is
        /// missing or appears twice, so the test fails loudly instead of reading the wrong stop.
        /// </summary>
        static JObject Stop(Session s, int id) =>
            s.ServerDriver()["Manifests"].SelectMany(m => m["Stops"]).Cast<JObject>().Single(t => (int)t["StopID"] == id);

        static Session AtStops()
        {
            var s = new Session();
            s.SignOn();
            // Row 1 selects the first manifest, and Manifest Stops opens its stop list.
            s.Do("row 1", "tap Manifest Stops");
            return s;
        }

        [Fact]
        public void TheStopsShowInOrderAndPullReloadsThem()
        {
            using var s = AtStops();
            Assert.Contains("== Stops ==\n#1 1  -  PICK  -  Dispatched / Lakeside Foods / Chicago ,  IL / (Accept Stop) (Decline Stop)\n#2 2  -  DROP  -  Dispatched / Dallas Market / Dallas ,  TX", s.Phone.Screen);
            // The status is changed on the server without the app knowing, so only a pull shows
            // stop 2 as Missed.
            s.ServerPut("manifeststop/v2/5002", "{\"StopStatus\": \"Missed\"}");
            Assert.Contains("#2 2  -  DROP  -  Missed", s.Do("pull"));
        }

        [Fact]
        public void AcceptStopAsksThenConfirmsTheStop()
        {
            using var s = AtStops();
            s.Afternoon();
            Assert.Contains("!! Accept Stop: Accept this Stop? [Yes, Accept Stop] [Cancel]", s.Do("tap Accept Stop #1"));
            // Yes confirms and OK dismisses the result. Afterwards stop 1's row ends before #2,
            // which shows its Accept and Decline buttons are gone.
            string screen = s.Do("answer Yes, Accept Stop", "answer OK");
            Assert.Contains("#1 1  -  PICK  -  Dispatched / Lakeside Foods / Chicago ,  IL\n#2", screen);
            Assert.Equal("Accepted", (string)Stop(s, 5001)["DriverConfirmed"]);
            // The accept comment is built as PU Accept, then the stop's company and city.
            Assert.Equal("PU Accept: Lakeside Foods, Chicago", (string)Stop(s, 5001)["CheckComment"]);
            // A 24-hour time: 3 pm is not sent as 03.
            Assert.InRange(int.Parse(((string)Stop(s, 5001)["CheckTime"]).Split(':')[0]), 15, 16);
        }

        [Fact]
        public void DeclineStopSendsTheReason()
        {
            using var s = AtStops();
            Assert.Contains("Reason for Decline:", s.Do("tap Decline Stop #2"));
            Assert.Contains("!! Declined!", s.Do("type Reason for Decline = dock closed", "tap Ok"));
            Assert.Contains("Dallas ,  TX\n", s.Do("answer OK"));
            // A decline is recorded only after a reason is typed and Ok is tapped.
            Assert.Equal("Declined", (string)Stop(s, 5002)["DriverConfirmed"]);
            // The typed reason follows the company and city after a dash, and the prefix is PU for
            // this drop stop too.
            Assert.Equal("PU Decline: Dallas Market, Dallas - dock closed", (string)Stop(s, 5002)["CheckComment"]);
        }

        [Fact]
        public void ACancelledOrEmptyDeclineChangesNothing()
        {
            using var s = AtStops();
            // Cancel, or Ok with an empty reason, leaves the buttons in place and sends nothing,
            // so DriverConfirmed stays null.
            Assert.Contains("Dallas ,  TX / (Accept Stop) (Decline Stop)", s.Do("tap Decline Stop #2", "tap Cancel"));
            Assert.Contains("Dallas ,  TX / (Accept Stop) (Decline Stop)", s.Do("tap Decline Stop #2", "tap Ok"));
            Assert.Null((string)Stop(s, 5002)["DriverConfirmed"]);
        }

        [Fact]
        public void StopDetailArrivesDepartsAndUpdatesTheStop()
        {
            using var s = AtStops();
            string screen = s.Do("row 2");
            // Before arrival only Arrive is enabled; Orders, Depart and Update Stop stay disabled.
            Assert.Contains("DROP\nDallas Market\n400 Elm St\nDallas TX , 75201\nOrders: 2\nAppointment required\nScheduled: 12/15/2026 08:00\nAppt ID: AP-5002\nContact: Receiving desk\nAppt Phone: 555-0199\nNotes: Use dock door 4\n(Arrive)\n(Orders, disabled)\n(Depart, disabled)", screen);
            Assert.Contains("(Update Stop, disabled) (Back to Stops)", screen);
            // Arriving enables Orders and Depart.
            Assert.Contains("(Orders)\n(Depart)", s.Do("tap Arrive"));
            Assert.Contains("== Orders ==\n#1 ORD-9002", s.Do("tap Orders"));
            // Back returns from the orders to the stop detail, and Depart is tapped before the
            // status and comment are set.
            s.Do("back", "tap Depart", "pick Status = Attempted", "type Comment = closed early");
            // Update Stop returns to the list with the new status already shown.
            Assert.Contains("#2 2  -  DROP  -  Attempted", s.Do("tap Update Stop"));
            var stop = Stop(s, 5002);
            Assert.Equal("Attempted", (string)stop["StopStatus"]);
            Assert.Equal("closed early", (string)stop["CheckComment"]);
            // DepartTime is only checked as present, because its value depends on the clock.
            Assert.NotNull((string)stop["DepartTime"]);
            // Row 1 opens the detail of stop 1, and Back to Stops returns to the list.
            Assert.Contains("== Stops ==", s.Do("row 1", "tap Back to Stops"));
        }
    }
}
