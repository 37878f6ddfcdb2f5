/*
 * Home page that keeps its content inside the iOS safe area and sets a new HomeViewModel as
 * binding context before InitializeComponent builds the XAML.
 */
using PelnoVo.Models;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace PelnoVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Home : ContentPage
    {
        public Home()
        {
            On<iOS>().SetUseSafeArea(true);
            BindingContext = new HomeViewModel();
            InitializeComponent();
        }
    }
}
