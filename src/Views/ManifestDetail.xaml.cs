/*
 * Builds a Xamarin.Forms page that stays inside the iOS safe area and binds to a new
 * ManifestDetailViewModel, which is given the page's navigation.
 */
namespace PelnoVo.Views {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ManifestDetail : global::Xamarin.Forms.ContentPage {
        
        /// <summary>
        /// Default constructor of ManifestDetail.
        /// </summary>
        public ManifestDetail() {
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            PelnoVo.Models.ManifestDetailViewModel vm = new PelnoVo.Models.ManifestDetailViewModel();
            // Set before InitializeComponent, so XAML bindings find the view model as they are
            // created.
            BindingContext = vm;
            this.InitializeComponent();
            // Hands the view model this page's navigation stack.
            vm.Navigation = Navigation;
        }
    }
}
