using PelnoVo.Classes;

namespace PelnoVo
{
    /// <summary>
    /// App-wide state: the signed-on driver, the current selections and the carrier's settings.
    /// </summary>
    public static class GlobalVariables
    {
        public static Driver Driver { get; set; }
        public static Manifest SelectedManifest { get; set; }
        public static Stop SelectedStop { get; set; }
        public static Order SelectedOrder { get; set; }

        public static string AuthCode { get; set; }
        public static string EntityID { get; set; }
        public static string EndPoint { get; set; }
        public static string AppCode { get; set; }
        public static int? Positionmins { get; set; }
        public static string Logofile { get; set; }
        public static int? Imagequality { get; set; }
        public static bool CreditHold { get; set; }

        public static bool LostConnection { get; set; }
        public static bool DisplayErrors { get; set; }
        public static string VersionNo { get; set; } = "Version 1.0.0";
        public static bool RefreshStops { get; set; }

        /// <summary>
        /// The carrier lookup address; the company code is appended to it.
        /// </summary>
        public static string CarrierLookup { get; set; } = "https://fw.welberio.example/client/v1/";
    }
}
