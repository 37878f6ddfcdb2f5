/*
 * Describes one manifest: tractor and trailer, departure and arrival, hubs, odometer readings,
 * origin and destination, status and the latest check call, linked to its Driver and its Stops.
 * The constructor starts Stops as an empty list; the nullable dates, hubs and odometer values may
 * stay unset.
 */
using System;
using System.Collections.Generic;

namespace PelnoVo.Classes
{
    public class Manifest
    {
        public Manifest()
        {
            Stops = new List<Stop>();
        }

        public int ManifestID { get; set; }
        public string ManifestNo { get; set; }
        public int DriverID { get; set; }
        public string TractorNo { get; set; }
        public string TrailerNo { get; set; }
        public string ManifestName { get; set; }
        public DateTime? DepartureDate { get; set; }
        public DateTime? ArrivalDate { get; set; }
        public string ManifestStatus { get; set; }
        public int? BegHub { get; set; }
        public int? EndHub { get; set; }
        public int? BegOdom { get; set; }
        public int? EndOdom { get; set; }
        public string OriginDock { get; set; }
        public string OriginCity { get; set; }
        public string DestinDock { get; set; }
        public string DestinCity { get; set; }
        public byte DriverStatus { get; set; }
        public int? ManifestStatusCode { get; set; }
        public int RecCount { get; set; }
        public string LastStop { get; set; }
        public DateTime? CheckDate { get; set; }
        /// <summary>
        /// A TimeSpan held apart from CheckDate, whereas local SQLite rows such as ManifestStart
        /// store both as strings.
        /// </summary>
        public TimeSpan? CheckTime { get; set; }
        public string CheckCity { get; set; }
        public string CheckComment { get; set; }
        public string DVIRException { get; set; }
        
        public virtual Driver Driver { get; set; }
        public virtual IList<Stop> Stops { get; set; }

    }
}
