/*
 * Page that owns its view model, feeds its list the view model's items and refresh command, and on
 * each appearance clears the selected item before reloading the list.
 */
using PelnoVo.Models;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace PelnoVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManifestList : ContentPage
    {
        ManifestListViewModel vm = new ManifestListViewModel();
        public ManifestList()
        {
            On<iOS>().SetUseSafeArea(true);
            BindingContext = vm;
            InitializeComponent();
            // Runs after InitializeComponent, since _manifestList only exists once the XAML has
            // been loaded.
            _manifestList.ItemsSource = vm.manifests;
            _manifestList.RefreshCommand = vm.RefreshCommand;
            vm.Navigation = Navigation;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            vm.ObjItemSelected = null;
            vm.SetListView();
        }
    }
}
