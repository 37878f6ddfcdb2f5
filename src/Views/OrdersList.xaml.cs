using PelnoVo.Models;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace PelnoVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrdersList : ContentPage
    {
        OrdersListViewModel vm = new OrdersListViewModel();
        public OrdersList()
        {
            On<iOS>().SetUseSafeArea(true);
            BindingContext = vm;
            InitializeComponent();
            // Set after InitializeComponent because _ordersList only exists once the XAML is loaded.
            _ordersList.ItemsSource = vm.orders;
            _ordersList.RefreshCommand = vm.RefreshCommand;
            vm.Navigation = Navigation;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Cleared on every return so the same order can be tapped again, and reloaded so an
            // updated order shows its new status.
            vm.ObjItemSelected = null;
            vm.SetListView();
        }
    }
}
