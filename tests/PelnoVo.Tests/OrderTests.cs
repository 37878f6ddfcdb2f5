/*
 * Drives the app through Session commands to a stop's orders and checks what the order screens
 * show and what the carrier server then holds. A PICK order asks for actual counts, a DROP order
 * asks for a signature, and a Completed order can't be opened. Updates, POD photos and a carrier
 * whose orders offer no camera are checked both on screen and in the server's JSON or its photo
 * folder.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PelnoVo.Tests
{
    public class OrderTests
    {
        /// <summary>
        /// Searches every stop of every manifest for the order; Single throws when no order, or
        /// more than one, has that OrderID.
        /// </summary>
        static JObject Order(Session s, int id) =>
            s.ServerDriver()["Manifests"].SelectMany(m => m["Stops"]).SelectMany(t => t["Orders"]).Cast<JObject>().Single(o => (int)o["OrderID"] == id);

        /// <summary>Signed on, at the orders of the manifest's stop on row N.</summary>
        static string AtOrders(Session s, int stop)
        {
            s.SignOn();
            return s.Do("row 1", "tap Manifest Stops", "row " + stop, "tap Arrive", "tap Orders");
        }

        [Fact]
        public void TheOrdersShowAndReloadOnPullAndOnReturn()
        {
            using var s = new Session();
            Assert.Contains("== Orders ==\n#1 ORD-9002  -  DROP  -  Open / Canned goods\n#2 ORD-9003  -  DROP  -  Completed / Paper towels", AtOrders(s, 2));
            // The server finds stop 5002 from the path and order 9002 from the body, then copies
            // OrderStatus into that order.
            s.ServerPut("manifestorder/v3/5002", "{\"OrderID\": 9002, \"OrderStatus\": \"Short\"}");
            Assert.Contains("#1 ORD-9002  -  DROP  -  Short", s.Do("pull"));
            s.ServerPut("manifestorder/v3/5002", "{\"OrderID\": 9002, \"OrderStatus\": \"Over\"}");
            // Opening an order and coming back to the list reloads it without a pull.
            Assert.Contains("#1 ORD-9002  -  DROP  -  Over", s.Do("row 1", "tap Back To Orders"));
        }

        [Fact]
        public void APickOrderAsksForCountsAndADropForTheSignature()
        {
            using var s = new Session();
            AtOrders(s, 1);
            string screen = s.Do("row 1");
            // A PICK order shows the Order No, Actual Pieces and Actual Weight entries, filled
            // with the order's own values.
            Assert.Contains("PICK\nOrder No: ORD-9001\nBill of Lading: BOL-ORD-9001\nPO No: PO-ORD-9001\nCommodity: [Canned goods]\nPallets: 2\nPieces: 10\nWeight: 1200\nStatus: [Completed v]\n(Capture Image)\nOrder No: [ORD-9001]\nActual Pieces: [10]\nActual Weight: [1200]\nComment: []", screen);
            Assert.DoesNotContain("Signed By", screen);
            screen = s.Do("back", "back", "back", "row 2", "tap Arrive", "tap Orders", "row 1");
            // A DROP order, on stop 2, has Signed By in their place, and its status also starts at
            // Completed.
            Assert.Contains("Status: [Completed v]\nSigned By: []\n(Capture Image)\nComment: []", screen);
        }

        [Fact]
        public void ACompletedOrderSaysSoAndGoesBack()
        {
            using var s = new Session();
            AtOrders(s, 2);
            // ORD-9003 is Completed, so opening it gives an alert and no order screen.
            Assert.Contains("!! TORSAREX Driver Mobile: This order is Completed", s.Do("row 2"));
            Assert.Contains("== Orders ==", s.Do("answer OK"));
        }

        [Fact]
        public void UpdateOrderUploadsTheOrder()
        {
            using var s = new Session();
            AtOrders(s, 1);
            // The screen's Actual Pieces, Actual Weight and Comment reach the server as Pieces,
            // ShipWeight and CheckComment.
            string screen = s.Do("row 1", "pick Status = Short", "type Order No = QO-6101A", "type Actual Pieces = 9", "type Actual Weight = 1100", "type Comment = one case torn", "tap Update Order");
            Assert.Contains("#1 QO-6101A  -  PICK  -  Short", screen);
            var order = Order(s, 9001);
            Assert.Equal(new object[] { "Short", "QO-6101A", 9, 1100, "one case torn" }, new object[] { (string)order["OrderStatus"], (string)order["OrderNo"], (int)order["Pieces"], (int)order["ShipWeight"], (string)order["CheckComment"] });

            // Opened again, the order keeps the status it was given.
            Assert.Contains("Status: [Short v]", s.Do("row 1"));

            // Only Signed By is typed for the DROP order, so it goes up with its starting status,
            // Completed, and an empty comment.
            screen = s.Do("back", "back", "back", "row 2", "tap Arrive", "tap Orders", "row 1", "type Signed By = Sam Poe", "tap Update Order");
            Assert.Contains("#1 ORD-9002  -  DROP  -  Completed", screen);
            order = Order(s, 9002);
            Assert.Equal(new object[] { "Completed", "Sam Poe", "" }, new object[] { (string)order["OrderStatus"], (string)order["SignedBy"], (string)order["CheckComment"] });
        }

        [Fact]
        public void CaptureImageUploadsAPodPhoto()
        {
            string image = Path.Combine(Path.GetTempPath(), "pod-" + Guid.NewGuid() + ".png");
            File.WriteAllBytes(image, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR4nGP4//8/AwAI/AL+p5qgoAAAAABJRU5ErkJggg=="));
            using var s = new Session(camera: image);
            AtOrders(s, 2);
            // The camera returns the file written above, and the server names uploads
            // ImageType_OrderNo_ticks, so a POD for ORD-9002 starts with POD_ORD-9002_.
            Assert.Contains("!! TORSAREX Driver Mobile: Image Saved", s.Do("row 1", "tap Capture Image"));
            string saved = Assert.Single(Directory.GetFiles(s.Photos));
            Assert.StartsWith("POD_ORD-9002_", Path.GetFileName(saved));
            // The stored photo must hold exactly the bytes the camera gave.
            Assert.Equal(File.ReadAllBytes(image), File.ReadAllBytes(saved));
        }

        [Fact]
        public void WithoutACameraThereIsNoPhoto()
        {
            using var s = new Session();
            AtOrders(s, 2);
            Assert.Contains("!! No Camera", s.Do("row 1", "tap Capture Image"));
            // The server makes its photo folder when it receives a photo, so a missing folder
            // shows that nothing was uploaded.
            Assert.False(Directory.Exists(s.Photos));
        }

        [Fact]
        public void ImageQualityZeroHidesTheCamera()
        {
            using var s = new Session();
            // Signs on with carrier bolt and its own driver; that driver's order screen must lack
            // Capture Image.
            s.SignOn("bolt", "201", "truck201");
            string screen = s.Do("row 1", "tap Manifest Stops", "row 1", "tap Arrive", "tap Orders", "row 1");
            Assert.Contains("== Order ==\nDROP\nOrder No: ORD-9101", screen);
            Assert.DoesNotContain("Capture Image", screen);
            // Signed on again after a restart, the carrier comes from local storage.
            s.Restart();
            s.SignOn("bolt", "201", "truck201");
            screen = s.Do("row 1", "tap Manifest Stops", "row 1", "tap Arrive", "tap Orders", "row 1");
            Assert.Contains("== Order ==\nDROP\nOrder No: ORD-9101", screen);
            Assert.DoesNotContain("Capture Image", screen);
        }
    }
}
