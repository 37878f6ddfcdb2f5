/*
 * A SQLite row in the manifestPhoto table holding one image as Base64 text, its image type and
 * scan date, and the invoice and order it belongs to.
 */
using SQLite;

namespace PelnoVo.Classes
{
    [Table("manifestPhoto")]
    public class ManifestPhoto
    {
        [AutoIncrement, PrimaryKey]
        public int ManifestPhotoID { get; set; }
        public int InvoiceID { get; set; }
        public int OrderID { get; set; }
        public string OrderNo { get; set; }
        public string Base64Data { get; set; }
        public string ImageType { get; set; }
        public string ScanDate { get; set; }
    }
}
