/*
 * A SQLite row in the manifestEnd table with end-of-manifest tractor, trailer, hub and odometer
 * values, inspection exception text, check call and coordinates; EndManifestID is filled in by
 * SQLite on insert.
 */
using SQLite;

namespace PelnoVo.Classes
{
    [Table("manifestEnd")]
    public class ManifestEnd
    {
        [AutoIncrement, PrimaryKey]
        public int EndManifestID { get; set; }
        public int ManifestID { get; set; }
        public string TractorNo { get; set; }
        public string TrailerNo { get; set; }
        public int BegHub { get; set; }
        public int EndHub { get; set; }
        public int BegOdom { get; set; }
        public int EndOdom { get; set; }
        public string DVIRException { get; set; }
        /// <summary>
        /// Date, time and coordinates are kept as strings.
        /// </summary>
        public string CheckDate { get; set; }
        public string CheckTime { get; set; }
        public string CheckCity { get; set; }
        public string CheckComment { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
    }
}
