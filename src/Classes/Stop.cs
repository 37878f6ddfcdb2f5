/*
 * Holds two data classes for delivery stops. Stop is an in-memory record of one stop on a
 * manifest, with nullable dates, times and amounts for values that may be absent, plus links to
 * its Manifest and its Orders. StopConfirmed is a separate, smaller record mapped by the SQLite
 * attributes to the local "stopconfirmed" table and stores a check with its position. It keeps the
 * check date, time and coordinates as strings, where Stop uses DateTime and TimeSpan for its check
 * fields.
 */
using System;
using System.Collections.Generic;
using SQLite;
using Newtonsoft.Json;

namespace PelnoVo.Classes {
    public class Stop {

        public int StopID { get; set; }
        public int StopSeqID { get; set; }
        public int ManifestID { get; set; }
        public string ManifestNo { get; set; }
        public string MoveType { get; set; }
        public string OrderNo { get; set; }
        public int? Pieces { get; set; }
        public int ShipWeight { get; set; }
        public int Pallets { get; set; }
        public string Commodity { get; set; }
        public string StopName { get; set; }
        public string StopAddress { get; set; }
        public string StopCity { get; set; }
        public string StopState { get; set; }
        public string StopZip { get; set; }
        public string StopPhone { get; set; }
        public string ApptPhone { get; set; }
        public string DockOpen { get; set; }
        public string DockClose { get; set; }
        public string ApptReq { get; set; }
        public DateTime? ApptDate { get; set; }
        public string ApptTime { get; set; }
        public string ApptWho { get; set; }
        public string ApptID { get; set; }
        public string ApptMade { get; set; }
        public string ApptInfo { get; set; }
        public decimal? CODAmount { get; set; }
        public string StopNotes { get; set; }
        public string InboundNotes { get; set; }
        public string OutboundNotes { get; set; }
        public int? InvoiceID { get; set; }
        public int RecCount { get; set; }
        public DateTime? ArriveDate { get; set; }
        public string ArriveTime { get; set; }
        public DateTime? DepartDate { get; set; }
        public string DepartTime { get; set; }
        public string SignedBy { get; set; }
        public string Completed { get; set; }
        public DateTime? CheckDate { get; set; }
        public TimeSpan? CheckTime { get; set; }
        public string CheckCity { get; set; }
        public string CheckComment { get; set; }
        public string StopStatus { get; set; }

        public string DriverConfirmed { get; set; }

        public virtual Manifest Manifest { get; set; }
        public virtual IList<Order> Orders { set; get; }

        /// <summary>
        /// Orders starts as an empty list, so callers can add or enumerate orders without a null
        /// check; Manifest has no such default and stays null until it is set.
        /// </summary>
        public Stop() {
            this.Orders = new List<Order>();
        }
    }

    [Table("stopconfirmed")]
    public class StopConfirmed {
        /// <summary>
        /// Because of AutoIncrement, SQLite assigns this key when a row is inserted, so new records
        /// leave it at its default of 0.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int StopConfirmedID { get; set; }
        /// <summary>
        /// This is not marked as a key or index; it only carries the stop's id value.
        /// </summary>
        public int StopID { get; set; }
        public string CheckDate { get; set; }
        public string CheckTime { get; set; }
        public string CheckComment { get; set; }

        public string Latitude { get; set; }

        public string Longitude { get; set; }

        public string DriverConfirmed { get; set; }
    }
}
