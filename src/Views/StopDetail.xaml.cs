/*
 * Code-behind for a stop detail page that enables the iOS safe area, binds a new view model, and
 * gives it this page's navigation.
 */
using PelnoVo.Models;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace PelnoVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class StopDetail : ContentPage
	{
        public StopDetail ()
		{
            On<iOS>().SetUseSafeArea(true);

            var viewModel = new StopDetailViewModel();

            BindingContext = viewModel;
            
            InitializeComponent();
            // Lets the view model push or pop pages itself.
            viewModel.Navigation = this.Navigation; 

        }
    }
}
