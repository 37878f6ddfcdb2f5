/*
 * Describes one order on a stop: invoice, order and stop IDs with their sequence numbers, bill of
 * lading and purchase order numbers, pieces, weight, pallets, linear feet, commodity, COD amount,
 * status, signature and the latest check call, with a link back to its Stop.
 */
using System;

namespace PelnoVo.Classes
{
    public class Order
    {
        public int InvoiceID { get; set; }
        public int OrderID { get; set; }
        public int OrderSeqID { get; set; }
        public int StopID { get; set; }
        public int StopSeqID { get; set; }
        public string MoveType { get; set; }
        public string OrderNo { get; set; }
        public string BOLNo { get; set; }
        public string PONo { get; set; }
        /// <summary>
        /// Nullable here but a plain int on ManifestOrder, so copying across needs a value for the
        /// missing case.
        /// </summary>
        public int? Pieces { get; set; }
        public int ShipWeight { get; set; }
        public int Pallets { get; set; }
        public int LinearFeet { get; set; }
        public string Commodity { get; set; }
        public decimal? CODAmount { get; set; }
        public string OrderStatus { get; set; }
        public int? PalletsIn { get; set; }
        public int? PalletsOut { get; set; }
        public string SignedBy { get; set; }
        public DateTime? CheckDate { get; set; }
        public TimeSpan? CheckTime { get; set; }
        public string CheckCity { get; set; }
        public string CheckComment { get; set; }
        public string StopNotes { get; set; }
        public int RecCount { get; set; }
        public virtual Stop Stop { get; set; }
    }
}
