/*
 * Assembles the main tabbed shell; the first two tabs get their own navigation stacks so each can
 * push pages independently.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelnoVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainTabPage : TabbedPage
    {
        public MainTabPage()
        {
            InitializeComponent();

            var manifestList = new NavigationPage(new ManifestList())
            {
                Title = "Home"
            };

            var home = new NavigationPage(new Home())
            {
                Title = "Driver"
            };

            Children.Add(manifestList);
            Children.Add(home);
            Children.Add(new Refresh());
            // Selecting this tab triggers LogOff.OnAppearing, which swaps out this whole tabbed
            // page for Login.
            Children.Add(new LogOff());
        }			
    }
}
