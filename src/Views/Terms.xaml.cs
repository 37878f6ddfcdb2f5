/*
 * Shows a fixed terms-of-use text on a page whose label is declared in the XAML. The constructor
 * first turns on the iOS safe-area inset, then builds the XAML layout, and then fills the label
 * with the agreement text written into the code.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace PelnoVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Terms : ContentPage
    {
        public Terms()
        {
            // Keeps the page content inside the iOS safe area, clear of the notch and status bar;
            // this iOS-specific setting has no effect on other platforms.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this.On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            // This must run before termsLabel is used, because the XAML-generated field is only
            // assigned inside InitializeComponent.
            InitializeComponent();
            // The embedded \r\n sequences make the label break lines at those points.
            termsLabel.Text = "PLEASE READ THESE TERMS OF USE (\"AGREEMENT\" OR \"TERMS OF USE\") CAREFULLY BEFORE USING THE WEBSITE, MOBILE APPLICATION, AND SERVICES OFFERED BY SOLUTIONS LLC dba QUASAREN (“QUASAREN”) \r\nAND ITS SUBSIDIARIES AND AFFILIATES. THIS AGREEMENT SETS FORTH THE LEGALLY BINDING TERMS AND CONDITIONS FOR YOUR USE OF THE TORSAREX DRIVER MOBILE APPLICATION AND WEBSITE PROVIDED BY SOLUTIONS LLC. \r\nBy using the website, mobile application, and services(collectively, the “TORSAREX Driver Mobile”) in any manner, including but not limited to visiting or browsing the Site, \r\nyou(the \"user\" or \"you\") agree to be bound by this Agreement, including those additional terms and conditions and policies referenced herein and / or available by hyperlink. \r\nThis Agreement applies to all users of the Site, including without limitation users who are vendors, customers, merchants, contributors of content, information and other materials or services on the Site. \r\nQuasaren reserves the right to modify the terms and conditions of this Agreement or its policies relating to the Quasaren Platform at any time, effective upon posting of an updated version of this Agreement on the \r\nQuasaren Platform.You are responsible for regularly reviewing this Agreement.Continued use of the Quasaren Platform after any such changes shall constitute your consent to such changes.";
        }
    }
}
