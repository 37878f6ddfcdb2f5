using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelnoVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Refresh : ContentPage
    {
        /// <summary>
        /// Loading page that shows an activity indicator. When it appears, it forwards to the Main tab page. Should not be navigated back to.
        /// </summary>
        public Refresh()
        {
            InitializeComponent();
        }


        /// <summary>
        /// When page is appearing, it changes over to the Main Page menu.
        /// </summary>
        protected override void OnAppearing()
        {
            // Base handling runs before this page is swapped out.
            base.OnAppearing();
            // Replacing the root page discards this page and its navigation stack, so back cannot
            // return here.
            Application.Current.MainPage = new MainTabPage();
        }
    }
}
