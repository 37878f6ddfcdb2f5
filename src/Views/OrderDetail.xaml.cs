/*
 * Code-behind for a page that respects the iOS safe area and gives its view model the page's
 * navigation.
 */
using PelnoVo.Models;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace PelnoVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderDetail : ContentPage
    {
        public OrderDetail()
        {
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);

            OrderDetailViewModel vm = new OrderDetailViewModel();

            // Set before InitializeComponent, so bindings built from the XAML already inherit this
            // view model as their source.
            BindingContext = vm;

            InitializeComponent();

            vm.Navigation = this.Navigation;
        }
    }
}
