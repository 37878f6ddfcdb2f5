using PelnoVo.Classes;
using PelnoVo.Data;
using System;
    using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace PelnoVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StopsList : ContentPage
    {

        readonly PelnoVo.Models.StopsListViewModel vm = new PelnoVo.Models.StopsListViewModel();
        readonly StopConfirmedRepo sqlStopConfirm = App.StopConfirmedRepo;

        #region Constructor

        public StopsList()
        {
            //Binds XAML for this
            On<iOS>().SetUseSafeArea(true);
            // The BindingContext is set before InitializeComponent, so the XAML bindings
            // (IsLoading, ObjItemSelected) resolve against vm.
            BindingContext = vm;

            InitializeComponent();

            //Binds XAML for list, this must be after InitializeComponent()
            _stopsList.ItemsSource = vm.stops;
            _stopsList.RefreshCommand = vm.RefreshCommand;
            // The view model gets this page's navigation so it can push pages itself.
            vm.Navigation = Navigation;
        }

        #endregion

        #region List and Item Methods
        protected override void OnAppearing()
        {

            base.OnAppearing();

            //This resets selected Item when you return to View
            vm.ObjItemSelected = null;

            // A full manifest reload happens only when the flag was raised elsewhere. The flag is
            // cleared so returning to this page later just rebuilds the list.
            if (GlobalVariables.RefreshStops)
            {
                vm.GetManifestData();
                GlobalVariables.RefreshStops = false;
            }
            else
            { vm.SetListView(); }
        }

        public async void AcceptStopOff(object sender, EventArgs e)
        {
            var btn = (Button)sender;
            var answer = await DisplayAlert("Accept Stop", "Accept this Stop?", "Yes, Accept Stop", "Cancel");

            if (answer == true)
            {
                await DisplayAlert("Accepted!", "You have Accepted this Stop", "OK");
                // CommandParameter is bound to the row's StopID in XAML, so it unboxes to int.
                var id = (int)btn.CommandParameter;
                foreach (var stop in GlobalVariables.SelectedManifest.Stops)
                {
                    if (stop.StopID == id)
                    {
                        // Setting the manifest copy here lets SetListView redraw the row, with the
                        // buttons hidden through the ConfirmedConverter binding.
                        stop.DriverConfirmed = "Accepted";
                        // This is not awaited, so the list refreshes without waiting for the local
                        // save or sync.
                        ConfirmStopAsync(stop.StopID, "PU Accept: " + stop.StopName + ", " + stop.StopCity, "Accepted");

                        vm.SetListView();
                        return;
                    }
                }
            }
        }

        public async void DeclineStopOff(object sender, EventArgs e)
        {
            var btn = (Button)sender;
            // Read before the prompt: when it closes the page appears again, the list is rebuilt
            // and this row's button loses its binding.
            var id = (int)btn.CommandParameter;
            var cancelResponse = await InputBox(Navigation);

            // Only a non-empty reason records a decline. Cancel returns "", and Ok with nothing
            // typed returns null; both skip everything below.
            if (!string.IsNullOrEmpty(cancelResponse))
            {
                await DisplayAlert("Declined!", "You have Declined this Stop", "OK");
                foreach (var stop in GlobalVariables.SelectedManifest.Stops)
                {
                    if (stop.StopID == id)
                    {
                        stop.DriverConfirmed = "Declined";
                        ConfirmStopAsync(stop.StopID, "PU Decline: " + stop.StopName + ", " + stop.StopCity + " - " + cancelResponse, "Declined");
                        vm.SetListView();
                        return;
                    }
                }
            }
        }

        #endregion

        #region Input Boxes

        public async void ConfirmStopAsync(int stopID, string checkComment, string driverConfirmed)
        {
            // The date has no leading zeros and a two-digit year, and the 24-hour time is taken
            // from a separate DateTime.Now call.
            var checkDate = DateTime.Now.ToString("M/d/yy");
            var checkTime = DateTime.Now.ToString("HH:mm");
            StopConfirmed confirmStop = new StopConfirmed
            {
                StopID = stopID,
                CheckDate = checkDate,
                CheckTime = checkTime,
                CheckComment = checkComment,
                DriverConfirmed = driverConfirmed
            };
            // The delete is awaited before the save, so the new record is written only after any
            // removal completes.
            await sqlStopConfirm.DeleteItemAsync(confirmStop);
            await sqlStopConfirm.SaveItemAsync(confirmStop);
            // Resync runs after the save, so the sync sees the answer just stored.
            await sqlStopConfirm.Resync(false);
        }

        //Used to get a response from the user
        public static Task<string> InputBox(INavigation navigation)
        {
            // Create a task completion source
            var tcs = new TaskCompletionSource<string>();
            // Only the first tap answers: a second one before the prompt is gone would pop and set
            // the result again.
            bool answered = false;

            // Create your async modal page
            var promptLabel = new Label() { Text = "Reason for Decline:" };
            promptLabel.HorizontalOptions = LayoutOptions.Center;
            promptLabel.FontAttributes = FontAttributes.Bold;

            Editor input = new Editor();
            input.HeightRequest = 200;
            input.BackgroundColor = Color.WhiteSmoke;

            var okButton = new Button { Text = "Ok" };
            okButton.WidthRequest = 100;
            okButton.BackgroundColor = Color.FromRgb(0.8, 0.8, 0.8);
            okButton.Clicked += async (s, e) =>
            {
                if (answered) { return; }
                answered = true;
                // After a button is clicked, pop the page and set the task result
                string response = input.Text;
                // The modal is popped before the result is set, so the awaiting caller resumes
                // with the prompt already gone.
                await navigation.PopModalAsync();
                tcs.SetResult(response);
            };

            var cancelButton = new Button { Text = "Cancel" };
            cancelButton.WidthRequest = 100;
            cancelButton.BackgroundColor = Color.FromRgb(0.8, 0.8, 0.8);
            cancelButton.Clicked += async (s, e) =>
            {
                if (answered) { return; }
                answered = true;
                // After a button is clicked, pop the page and set the task result
                await navigation.PopModalAsync();
                // An empty string means Cancel. DeclineStopOff treats "" as "no decline" and
                // leaves the stop unchanged.
                tcs.SetResult("");
            };

            var stackLayout = new StackLayout
            {
                Children = { okButton, cancelButton },
                Orientation = StackOrientation.Horizontal
            };

            var outerLayout = new StackLayout
            {
                Children = { promptLabel, input, stackLayout },
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0, 40, 0, 0),
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            var prompt = new ContentPage
            {
                Content = outerLayout
            };

            // The push is not awaited. The returned task completes only when Ok or Cancel is
            // tapped on the modal page.
            navigation.PushModalAsync(prompt);

            // Return the task. awaiting InputBox will wait for task completion...which 
            // will happen in the okButton.Clicked handler!
            return tcs.Task;
        }
        #endregion
    }

}
