/*
 * Backs the detail page of one manifest stop: it copies the selected stop's display fields once,
 * at construction, and lets the driver record arrival, departure, a status and a comment. The
 * commands form a sequence. Arrive opens the orders and departure flags, and Depart opens the
 * update flag. UpdateStop then writes the stop back through ManifestStopRepo, resynchronises, sets
 * GlobalVariables.RefreshStops and pops the page. The page must assign Navigation before
 * GoToOrders, UpdateStop or BackToStops run. Later changes to GlobalVariables.SelectedStop do not
 * show here, because the fields are read only once.
 */
using PelnoVo.Classes;
using PelnoVo.Data;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace PelnoVo.Models
{
    using PelnoVo.Views;

    /// <summary>
    /// View model for one stop. Its initializers read GlobalVariables.SelectedStop, which must be
    /// set first.
    /// </summary>
    class StopDetailViewModel : INotifyPropertyChanged
    {
        ManifestStopRepo sqlManifestStop = App.ManifestStopRepo;

        // Variables & Default values
        #region variables
        private string moveType = GlobalVariables.SelectedStop.MoveType;
        private string stopName = GlobalVariables.SelectedStop.StopName;
        private string stopAddress = GlobalVariables.SelectedStop.StopAddress;
        private string stopCity = GlobalVariables.SelectedStop.StopCity;
        private string stopState = GlobalVariables.SelectedStop.StopState;
        private string stopZip = GlobalVariables.SelectedStop.StopZip;
        /// <summary>
        /// Reads Orders.Count once, so Orders must not be null, and orders added later do not
        /// change OrderCount.
        /// </summary>
        private int orderCount = GlobalVariables.SelectedStop.Orders.Count;
        private string apptInfo = GlobalVariables.SelectedStop.ApptInfo;
        /// <summary>
        /// Gives the date as M/d/yyyy (no leading zeros), then a space and the time text. With no
        /// ApptDate, the ?. gives null and the result is a space followed by ApptTime.
        /// </summary>
        private string scheduled = GlobalVariables.SelectedStop.ApptDate?.ToString("M/d/yyyy") + " " + GlobalVariables.SelectedStop.ApptTime;
        private string apptID = GlobalVariables.SelectedStop.ApptID;
        private string apptWho = GlobalVariables.SelectedStop.ApptWho;
        private string apptPhone = GlobalVariables.SelectedStop.ApptPhone;
        private string stopNotes = GlobalVariables.SelectedStop.StopNotes;
        /// <summary>
        /// Arrival and departure default to today at 00:00, because an unset TimeSpan is zero. An
        /// update saved without Arrive or Depart therefore records today's date and "00:00".
        /// </summary>
        private DateTime arriveDate = DateTime.Today;
        private TimeSpan arriveTime;
        private DateTime departDate = DateTime.Today;
        private TimeSpan departTime;
        /// <summary>
        /// All the enable flags start false. The commands have no canExecute, so these flags only
        /// restrict whatever binds to them.
        /// </summary>
        private bool arriveDateTimeEnabled;
        private bool departDateTimeEnabled;
        private bool orderEnabled;
        private bool departEnabled;
        private bool updateEnabled;
        /// <summary>
        /// Status and comment start from the stored stop, so an update without edits writes them
        /// back unchanged.
        /// </summary>
        private string selectedStatus = GlobalVariables.SelectedStop.StopStatus;
        private string checkComment = GlobalVariables.SelectedStop.CheckComment;
        #endregion

        // Models APP defined commands
        public Command ArriveCommand { get; protected set; }
        public Command OrderCommand { get; protected set; }
        public Command DepartCommand { get; protected set; }
        public Command UpdateCommand { get; protected set; }
        public Command BackCommand { get; protected set; }

        public StopDetailViewModel()
        {
            ArriveCommand = new Command(Arrive);
            OrderCommand = new Command(GoToOrders);
            DepartCommand = new Command(Depart);
            UpdateCommand = new Command(UpdateStop);
            BackCommand = new Command(BackToStops);
        }

        #region ButtonCommands
        // Stamps the arrival now and opens the orders and the departure
        private void Arrive()
        {
            ArriveDate = DateTime.Today;
            // Seconds are dropped: a tap at 14:37:52 gives 14:37, matching the HH:mm format that
            // UpdateStop saves.
            ArriveTime = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, 0);
            ArriveDateTimeEnabled = true;
            OrderEnabled = true;
            DepartEnabled = true;
        }

        private async void GoToOrders()
        {
            // Uses the Navigation the page assigned; while it is still null, this throws a
            // NullReferenceException inside an async void method.
            await Navigation.PushAsync(new OrdersList());
        }

        // Stamps the departure now and allows the update
        private void Depart()
        {
            DepartDate = DateTime.Today;
            DepartTime = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, 0);
            DepartDateTimeEnabled = true;
            UpdateEnabled = true;
        }

        // Save the stop to DB, sync it and reload the stops on return
        private async void UpdateStop()
        {
            try
            {
                // Only the times, check fields, status and confirmation are filled; the display
                // fields shown on the page are not copied. Times are added to today and formatted,
                // so a TimeSpan of 14:37 becomes "14:37". The check date uses a two-digit year
                // (M/d/yy), while the arrive and depart dates use four. CheckCity joins state and
                // city with no separator, so "TX" and "Dallas" give "TXDallas". A null comment
                // becomes an empty string, and double and single quotes become backticks.
                ManifestStop stop = new ManifestStop()
                {
                    StopID = GlobalVariables.SelectedStop.StopID,
                    ArriveDate = ArriveDate.ToString("M/d/yyyy"),
                    ArriveTime = DateTime.Today.Add(ArriveTime).ToString("HH:mm"),
                    DepartDate = DepartDate.ToString("M/d/yyyy"),
                    DepartTime = DateTime.Today.Add(DepartTime).ToString("HH:mm"),
                    SignedBy = GlobalVariables.SelectedStop.SignedBy ?? "",
                    CheckDate = DateTime.Now.ToString("M/d/yy"),
                    CheckTime = DateTime.Now.ToString("HH:mm"),
                    CheckCity = GlobalVariables.SelectedStop.StopState + GlobalVariables.SelectedStop.StopCity,
                    CheckComment = (CheckComment ?? "").Replace("\"", "`").Replace("'", "`"),
                    StopStatus = SelectedStatus,
                    Latitude = "",
                    Longitude = "",
                    DriverConfirmed = GlobalVariables.SelectedStop.DriverConfirmed
                };

                // The stop is deleted and saved as a new row rather than updated in place. The
                // awaits keep delete, save and resync in that order.
                await sqlManifestStop.DeleteItemAsync(stop);
                await sqlManifestStop.SaveItemAsync(stop);
                await sqlManifestStop.Resync(false);
                // Set before the pop, so the flag is already true when the page underneath appears
                // again.
                GlobalVariables.RefreshStops = true;
                await Navigation.PopAsync();
            }
            catch (Exception e)
            {
                // Any failure skips the pop and leaves the page open. The message is shown only
                // when DisplayErrors is set.
                if (GlobalVariables.DisplayErrors)
                {
                    await Application.Current.MainPage.DisplayAlert("Error", e.Message, "OK");
                }
            }
        }

        // Return to Stops list page
        private void BackToStops()
        {
            // The pop is not awaited, so BackToStops returns before the page is removed.
            Navigation.PopAsync();
        }
        #endregion ButtonCommands

        #region Input & Output
        // Raises the PropertyChanged event when property is changed
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public string MoveType
        {
            get { return moveType; }
            set { moveType = value; OnPropertyChanged(); }
        }
        public string StopName
        {
            get { return stopName; }
            set { stopName = value; OnPropertyChanged(); }
        }
        public string StopAddress
        {
            get { return stopAddress; }
            set { stopAddress = value; OnPropertyChanged(); }
        }
        public string StopCity
        {
            get { return stopCity; }
            set { stopCity = value; OnPropertyChanged(); }
        }
        public string StopState
        {
            get { return stopState; }
            set { stopState = value; OnPropertyChanged(); }
        }
        public string StopZip
        {
            get { return stopZip; }
            set { stopZip = value; OnPropertyChanged(); }
        }
        public int OrderCount
        {
            get { return orderCount; }
            set { orderCount = value; OnPropertyChanged(); }
        }
        public string ApptInfo
        {
            get { return apptInfo; }
            set { apptInfo = value; OnPropertyChanged(); }
        }
        /// <summary>
        /// apptDateTime exposes the scheduled text built at construction. Setting it replaces that
        /// text only in this view model, not on the stored stop.
        /// </summary>
        public string apptDateTime
        {
            get { return scheduled; }
            set { scheduled = value; OnPropertyChanged(); }
        }
        public string ApptID
        {
            get { return apptID; }
            set { apptID = value; OnPropertyChanged(); }
        }
        public string ApptWho
        {
            get { return apptWho; }
            set { apptWho = value; OnPropertyChanged(); }
        }
        public string ApptPhone
        {
            get { return apptPhone; }
            set { apptPhone = value; OnPropertyChanged(); }
        }
        public string StopNotes
        {
            get { return stopNotes; }
            set { stopNotes = value; OnPropertyChanged(); }
        }
        public DateTime ArriveDate
        {
            get { return arriveDate; }
            set { arriveDate = value; OnPropertyChanged(); }
        }
        public TimeSpan ArriveTime
        {
            get { return arriveTime; }
            set { arriveTime = value; OnPropertyChanged(); }
        }
        public DateTime DepartDate
        {
            get { return departDate; }
            set { departDate = value; OnPropertyChanged(); }
        }
        public TimeSpan DepartTime
        {
            get { return departTime; }
            set { departTime = value; OnPropertyChanged(); }
        }
        public bool ArriveDateTimeEnabled
        {
            get { return arriveDateTimeEnabled; }
            set { arriveDateTimeEnabled = value; OnPropertyChanged(); }
        }
        public bool DepartDateTimeEnabled
        {
            get { return departDateTimeEnabled; }
            set { departDateTimeEnabled = value; OnPropertyChanged(); }
        }
        public bool OrderEnabled
        {
            get { return orderEnabled; }
            set { orderEnabled = value; OnPropertyChanged(); }
        }
        public bool DepartEnabled
        {
            get { return departEnabled; }
            set { departEnabled = value; OnPropertyChanged(); }
        }
        public bool UpdateEnabled
        {
            get { return updateEnabled; }
            set { updateEnabled = value; OnPropertyChanged(); }
        }
        public string SelectedStatus
        {
            get { return selectedStatus; }
            set { selectedStatus = value; OnPropertyChanged(); }
        }
        public string CheckComment
        {
            get { return checkComment; }
            set { checkComment = value; OnPropertyChanged(); }
        }
        #endregion

        public INavigation Navigation { get; set; }
    }
}
