/*
 * A SQLite row in the manifestStart table with the same fields as ManifestEnd. StartManifestRepo
 * uploads each row under its ManifestID and, on success, marks that manifest as started in memory.
 */
using SQLite;

namespace PelnoVo.Classes
{
    [Table("manifestStart")]
    public class ManifestStart
    {
        [AutoIncrement, PrimaryKey]
        public int StartManifestID { get; set; }
        /// <summary>
        /// The key used in the upload path; StartManifestID is only the local row number.
        /// </summary>
        public int ManifestID { get; set; }
        public string TractorNo { get; set; }
        public string TrailerNo { get; set; }
        public int BegHub { get; set; }
        public int EndHub { get; set; }
        public int BegOdom { get; set; }
        public int EndOdom { get; set; }
        public string DVIRException { get; set; }
        public string CheckDate { get; set; }
        public string CheckTime { get; set; }
        public string CheckCity { get; set; }
        public string CheckComment { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
    }
}
