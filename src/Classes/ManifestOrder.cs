/*
 * A SQLite row in the manifestOrder table recording one order's status, move type, arrival,
 * signature, piece count, weight, check call and coordinates. ManifestOrderRepo finds and uploads
 * these rows by StopID.
 */
using SQLite;

namespace PelnoVo.Classes
{
    [Table("manifestOrder")]
    public class ManifestOrder
    {
        [AutoIncrement, PrimaryKey]
        public int ManifestOrderID { get; set; }
        public int InvoiceID { get; set; }
        public int OrderID { get; set; }
        /// <summary>
        /// Not marked unique, so several rows can share a stop; a lookup by StopID returns only the
        /// first.
        /// </summary>
        public int StopID { get; set; }
        public string OrderStatus { get; set; }
        public string MoveType { get; set; }
        public string ArriveDate { get; set; }
        public string ArriveTime { get; set; }
        public string SignedBy { get; set; }
        public string OrderNo { get; set; }
        public int Pieces { get; set; }
        public int ShipWeight { get; set; }
        public string CheckDate { get; set; }
        public string CheckTime { get; set; }
        public string CheckCity { get; set; }
        public string CheckComment { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
    }
}
