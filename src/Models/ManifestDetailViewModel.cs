/*
 * Backs the page for one selected manifest. When constructed, it copies the manifest's fields from
 * GlobalVariables.SelectedManifest into bindable properties, and InitializeManifest uses the
 * status to decide whether the start or the end button shows. StartManifest builds a ManifestStart
 * record, stores it through the start repository and, when the resync reports success, swaps the
 * buttons and opens the stops list. EndManifest refuses while orders are open or odometer and hub
 * readings are missing or reversed; otherwise it stores a ManifestEnd record and pops the page
 * after a successful resync. Navigation must be assigned before any command runs.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace PelnoVo.Models
{
    using PelnoVo.Classes;
    using PelnoVo.Data;
    using PelnoVo.Views;

    class ManifestDetailViewModel : INotifyPropertyChanged
    {
        private readonly DriverMobile dm = new DriverMobile();
        StartManifestRepo sqlStartManifest = App.StartManifestRepo;
        EndManifestRepo sqlEndManifestRepo = App.EndManifestRepo;

        private bool isEnabled = true;
        private bool isLoading;


        // Variables
        #region variables
        private string manifestNo = GlobalVariables.SelectedManifest.ManifestNo;
        /// <summary>
        /// These initializers run when the view model is created, so
        /// GlobalVariables.SelectedManifest must already be set; a null selection throws during
        /// construction.
        /// </summary>
        private string manifestStatus = GlobalVariables.SelectedManifest.ManifestStatus;
        private string manifestName = GlobalVariables.SelectedManifest.ManifestName;
        /// <summary>
        /// Stops must be non-null here too; the count is taken once and does not follow later
        /// changes to the list.
        /// </summary>
        private int manifeststopcount = GlobalVariables.SelectedManifest.Stops.Count;
        private string tractorNo = GlobalVariables.SelectedManifest.TractorNo;
        private string trailerNo = GlobalVariables.SelectedManifest.TrailerNo;
        /// <summary>
        /// Odometer readings are kept as text and parsed with int.Parse only when a command runs,
        /// so non-numeric input fails then, not when it is entered.
        /// </summary>
        private string begOdom;
        private string endOdom;
        private string checkComment = GlobalVariables.SelectedManifest.CheckComment;
        /// <summary>
        /// The button flags are also public fields; writing a field directly raises no
        /// PropertyChanged, so changes should go through StartBtnShown and EndBtnShown.
        /// </summary>
        public bool endBtnShown = false;
        public bool startBtnShown = true;
        private string selectedDVIR = GlobalVariables.SelectedManifest.DVIRException;

        #endregion

        public Command StopsCommand { get; protected set; }
        public Command StartCommand { get; protected set; }
        public Command EndCommand { get; protected set; }

        /// <summary>
        /// Each command's can-execute check reads IsEnabled; InitializeManifest runs after the
        /// commands exist and sets the odometer text and button flags.
        /// </summary>
        public ManifestDetailViewModel()
        {
            StopsCommand = new Command(GoToStops, () => IsEnabled);
            StartCommand = new Command(StartManifest, () => IsEnabled);
            EndCommand = new Command(EndManifest, () => IsEnabled);

            InitializeManifest();
        }

        // Initialize manifest showing start or end button
        private void InitializeManifest()
        {
            // A null reading leaves the text null; StartManifest treats null or empty as 0 and
            // EndManifest rewrites it to "0".
            if (GlobalVariables.SelectedManifest.BegOdom != null)
            {
                BegOdom = GlobalVariables.SelectedManifest.BegOdom.ToString();
            }
            if (GlobalVariables.SelectedManifest.EndOdom != null)
            {
                EndOdom = GlobalVariables.SelectedManifest.EndOdom.ToString();
            }

            // Only the exact status "Started" shows the end button; any other status, including
            // null, shows the start button.
            if (GlobalVariables.SelectedManifest.ManifestStatus == "Started")
            {
                StartBtnShown = false;
                EndBtnShown = true;
            }
            else
            {
                StartBtnShown = true;
                EndBtnShown = false;
            }
        }

        // Stops button command
        private async void GoToStops()
        {
            // ResyncAllTables is called without await, then StopsList is pushed.
            this.dm.ResyncAllTables(false);            
            await Navigation.PushAsync(new StopsList());
        }

        // Start Manifest
        private async void StartManifest()
        {
            try
            {
                string checkCity;
                // CheckCity moves the last two characters to the front and drops the two before
                // them: "Springfield, IL" (15 characters) becomes "IL" + "Springfield" =
                // "ILSpringfield". A city shorter than four characters makes Substring throw,
                // which lands in the catch below.
                if (GlobalVariables.SelectedManifest.OriginCity == null) { checkCity = ""; }
                else { checkCity = GlobalVariables.SelectedManifest.OriginCity.Substring(GlobalVariables.SelectedManifest.OriginCity.Length - 2) + GlobalVariables.SelectedManifest.OriginCity.Substring(0, GlobalVariables.SelectedManifest.OriginCity.Length - 4); }

                ManifestStart ms = new ManifestStart()
                {
                    ManifestID = GlobalVariables.SelectedManifest.ManifestID,
                    TractorNo = TractorNo.Replace("\"", "`").Replace("'", "`"),
                    TrailerNo = TrailerNo.Replace("\"", "`").Replace("'", "`"),
                    BegHub = GlobalVariables.SelectedManifest.BegHub ?? 0,
                    EndHub = GlobalVariables.SelectedManifest.EndHub ?? 0,
                    EndOdom = 0,
                    DVIRException = SelectedDVIR,
                    CheckDate = DateTime.Now.ToString("M/d/yy"),
                    CheckTime = DateTime.Now.ToString("HH:mm"),
                    CheckCity = checkCity,
                    CheckComment = (CheckComment ?? "").Replace("\"", "`").Replace("'", "`"),
                    Latitude = "",
                    Longitude = ""
                };
                // Empty or null odometer text becomes 0; anything else must parse as an int, or
                // int.Parse throws into the catch.
                if (string.IsNullOrEmpty(BegOdom))
                {
                    ms.BegOdom = 0;
                }
                else
                {
                    ms.BegOdom = int.Parse(BegOdom);
                }

                // The delete is awaited before the save, and both finish before Resync runs.
                await sqlStartManifest.DeleteItemAsync(ms);
                await sqlStartManifest.SaveItemAsync(ms);
                // The buttons swap and the stops list opens only when Resync returns true; on
                // false the page stays as it was, with no message.
                if (await this.sqlStartManifest.Resync(false))
                {
                    StartBtnShown = false;
                    EndBtnShown = true;
                    await Navigation.PushAsync(new StopsList());
                }
            }
            catch (Exception e)
            {
                // Exceptions end the command; the message is shown only when
                // GlobalVariables.DisplayErrors is on.
                if (GlobalVariables.DisplayErrors)
                {
                    await Application.Current.MainPage.DisplayAlert("Error", e.Message, "OK");
                }
            }
        }

        // End Manifest
        private async void EndManifest()
        {
            try
            {
                //--Check to make sure all orders are verified
                int count = 0;
                // Counts orders across all stops whose status is still "DL Enrouted", "Dispatched"
                // or "Open"; any such order blocks ending the manifest.
                foreach (Stop s in GlobalVariables.SelectedManifest.Stops)
                {
                    foreach (Order o in s.Orders)
                    {
                        if (o.OrderStatus == "DL Enrouted" || o.OrderStatus == "Dispatched" || o.OrderStatus == "Open")
                        {
                            count = count + 1;
                        }
                    }
                }


                //--In case odom mileages are null or cleared
                if (string.IsNullOrEmpty(this.BegOdom)) { this.BegOdom = "0"; }
                // Null or empty readings become "0" for the checks below.
                if (string.IsNullOrEmpty(this.EndOdom)) { this.EndOdom = "0"; }

                //--Checks
                if (count > 0)
                {
                    // The checks run in order, and the first failing one shows its alert and
                    // returns before anything is saved.
                    await Application.Current.MainPage.DisplayAlert("TORSAREX Driver Mobile", "You have " + count + " orders to be updated before ending your manifest", "OK");
                    return;
                }
                else if ((int.Parse(this.BegOdom) != 0 && int.Parse(this.EndOdom) == 0) || (GlobalVariables.SelectedManifest.BegHub != 0 && GlobalVariables.SelectedManifest.EndHub == 0))
                {
                    // Example: BegOdom "1200" with EndOdom "0", or left empty and rewritten to
                    // "0", stops here; so does a beginning hub reading other than 0 with an ending
                    // hub of 0.
                    await Application.Current.MainPage.DisplayAlert("TORSAREX Driver Mobile", "You have not entered your ending Hub or Odometer mileage", "info");
                    return;
                }
                else if (GlobalVariables.SelectedManifest.BegHub > GlobalVariables.SelectedManifest.EndHub || int.Parse(this.BegOdom) > int.Parse(this.EndOdom))
                {
                    // Example: BegOdom "1200" with EndOdom "1150" stops here; equal readings pass,
                    // since only a strictly greater beginning is refused. Hub values come from the
                    // global manifest, not from editable properties.
                    await Application.Current.MainPage.DisplayAlert("TORSAREX Driver Mobile", "Ending Hub or Odometer mileage must be greater than Beginning", "info");
                    return;
                }

                ManifestEnd me = new ManifestEnd()
                {
                    ManifestID = GlobalVariables.SelectedManifest.ManifestID,
                    TractorNo = TractorNo.Replace("\"", "`").Replace("'", "`"),
                    TrailerNo = TrailerNo.Replace("\"", "`").Replace("'", "`"),
                    BegHub = GlobalVariables.SelectedManifest.BegHub ?? 0,
                    EndHub = GlobalVariables.SelectedManifest.EndHub ?? 0,
                    BegOdom = int.Parse(this.BegOdom),
                    EndOdom = int.Parse(this.EndOdom),
                    DVIRException = SelectedDVIR,
                    CheckDate = DateTime.Now.ToString("M/d/yy"),
                    CheckTime = DateTime.Now.ToString("HH:mm"),
                    CheckCity = "",
                    CheckComment = (CheckComment ?? "").Replace("\"", "`").Replace("'", "`"),
                    Latitude = "",
                    Longitude = ""
                };

                // Same reordering as in StartManifest, applied to the destination city; a null
                // destination leaves CheckCity empty.
                if (GlobalVariables.SelectedManifest.DestinCity != null) { me.CheckCity = GlobalVariables.SelectedManifest.DestinCity.Substring(GlobalVariables.SelectedManifest.DestinCity.Length - 2) + GlobalVariables.SelectedManifest.DestinCity.Substring(0, GlobalVariables.SelectedManifest.DestinCity.Length - 4); }

                await sqlEndManifestRepo.DeleteItemAsync(me);
                await sqlEndManifestRepo.SaveItemAsync(me);
                // The page pops only after a successful resync; a false result leaves the driver
                // on this page.
                if (await this.sqlEndManifestRepo.Resync(false))
                {
                    await this.Navigation.PopAsync();
                }
            }
            catch (Exception e)
            {
                if (GlobalVariables.DisplayErrors)
                {
                    await Application.Current.MainPage.DisplayAlert("Error", e.Message, "OK");
                }
            }
        }


        #region Input & Output
        // Raises the PropertyChanged event when property is changed
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        public string ManifestNo
        {
            get { return manifestNo; }
            set { manifestNo = value; OnPropertyChanged(); }
        }
        public string ManifestStatus
        {
            get { return manifestStatus; }
            set { manifestStatus = value; OnPropertyChanged(); }
        }
        public string ManifestName
        {
            get { return manifestName; }
            set { manifestName = value; OnPropertyChanged(); }
        }
        public int Manifeststopcount
        {
            get { return manifeststopcount; }
            set { manifeststopcount = value; OnPropertyChanged(); }
        }
        public string TractorNo
        {
            get { return tractorNo; }
            set { tractorNo = value; OnPropertyChanged(); }
        }
        public string TrailerNo
        {
            get { return trailerNo; }
            set { trailerNo = value; OnPropertyChanged(); }
        }
        public string BegOdom
        {
            get { return begOdom; }
            set { begOdom = value; OnPropertyChanged(); }
        }
        public string EndOdom
        {
            get { return endOdom; }
            set { endOdom = value; OnPropertyChanged(); }
        }
        public string CheckComment
        {
            get { return checkComment; }
            set { checkComment = value; OnPropertyChanged(); }
        }
        public string SelectedDVIR
        {
            get { return selectedDVIR; }
            set { selectedDVIR = value; OnPropertyChanged(); }
        }
        public bool EndBtnShown
        {
            get { return endBtnShown; }
            set { endBtnShown = value; OnPropertyChanged(); }
        }
        public bool StartBtnShown
        {
            get { return startBtnShown; }
            set { startBtnShown = value; OnPropertyChanged(); }
        }
        // Create the OnPropertyChanged method to raise the event
        void OnPropertyChanged([CallerMemberName] string name = "")
        {
            // PropertyChanged starts as an empty delegate, so the null check never skips the call;
            // the name comes from the calling property through CallerMemberName.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set { this.isEnabled = value; OnPropertyChanged(); }
        }

        public bool IsLoading
        {
            get { return isLoading; }
            // Setting IsLoading also sets IsEnabled to the opposite value, which the commands'
            // can-execute checks read.
            set { isLoading = value; IsEnabled = !value; OnPropertyChanged(); }
        }

        #endregion
        /// <summary>
        /// Assigned from outside; the commands use it without a null check.
        /// </summary>
        public INavigation Navigation { get; set; }
    }
}
