/*
 * A SQLite row in the manifestStop table recording one stop's arrival and departure, signature,
 * check call, status, coordinates and driver confirmation, all as strings; ManifestStopRepo
 * matches and uploads rows by StopID.
 */
using SQLite;

namespace PelnoVo.Classes
{
    [Table("manifestStop")]
    public class ManifestStop
    {
        [AutoIncrement, PrimaryKey]
        public int ManifestStopID { get; set; }
        public int StopID { get; set; }
        public string ArriveDate { get; set; }
        public string ArriveTime { get; set; }
        public string DepartDate { get; set; }
        public string DepartTime { get; set; }
        public string SignedBy { get; set; }
        public string CheckDate { get; set; }
        public string CheckTime { get; set; }
        public string CheckCity { get; set; }
        public string CheckComment { get; set; }
        public string StopStatus { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        /// <summary>
        /// Stored as text, not as a bool.
        /// </summary>
        public string DriverConfirmed { get; set; }
    }
}
