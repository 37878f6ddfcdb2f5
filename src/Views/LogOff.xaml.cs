/*
 * Page that has no content of its own: as soon as it is shown, it sends the app back to the login
 * screen.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelnoVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogOff : ContentPage
    {
        public LogOff()
		{
			InitializeComponent(); 
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Replacing MainPage discards the current UI, tabs included, so Login becomes the only
            // page left.
            Application.Current.MainPage = new NavigationPage(new Login());
            Application.Current.MainPage.Navigation.PopToRootAsync();
        }
    }
}
