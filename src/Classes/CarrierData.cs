/*
 * Plain data holder for one client's settings, such as an app code, endpoint, logo, banner, credit
 * hold flag and entity ID; the nullable ints may be left unset.
 */
namespace PelnoVo.Classes
{
    public class CarrierData
    {
        public int? ClientAppID { get; set; }
        public string AppCode { get; set; }
        public int? ClientID { get; set; }
        public string EndPoint { get; set; }
        public string Logofile { get; set; }
        public string LogoClass { get; set; }
        public int? Positionmins { get; set; }
        public int? Imagequality { get; set; }
        /// <summary>
        /// Non-nullable, so it reads false until something assigns it.
        /// </summary>
        public bool CreditHold { get; set; }
        public string EntityID { get; set; }
        public int? UserCount { get; set; }
        public int? EntityType { get; set; }
        public string BannerHTML { get; set; }

    }
}
