/*
 * Backs the detail page of the order in GlobalVariables.SelectedOrder. On construction it copies
 * that order's fields. InitializeDetailsAsync then closes the page for completed orders, decides
 * which pick, drop and camera controls show, defaults the status to "Completed" and loads the
 * piece count. UpdateOrder combines the edited values with the selected stop into a ManifestOrder
 * row, stores it, resyncs and pops. TakePhoto captures a camera image, stores it base64-encoded as
 * a ManifestPhoto and resyncs the photo repository. GlobalVariables.SelectedStop and Navigation
 * must be set before the commands run.
 */
using PelnoVo.Classes;
using PelnoVo.Data;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions; // Added when using camera
using Plugin.Permissions.Abstractions; // Added when using camera
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace PelnoVo.Models
{
    using PelnoVo.Views;

    class OrderDetailViewModel : INotifyPropertyChanged
    {
        ManifestOrderRepo sqlManifestOrder = App.ManifestOrderRepo;
        PhotoRepo sqlManifestPhoto = App.PhotoRepo;

        private bool isEnabled = true;
        private bool isLoading;

        // Variables & Default values
        #region variables
        // Show prompts and hide camera button if there is no camera available
        private bool hidePickPrompts;
        /// <summary>
        /// These three flags are written only through setters that store the opposite of the
        /// assigned value; see HidePickPrompts.
        /// </summary>
        private bool hideDropPrompts;
        private bool hideCamera;
        /// <summary>
        /// Initializers read GlobalVariables.SelectedOrder at construction, so it must be set
        /// first; a null order throws here.
        /// </summary>
        private string moveType = GlobalVariables.SelectedOrder.MoveType;
        private string orderNo = GlobalVariables.SelectedOrder.OrderNo;
        private string bolNo = GlobalVariables.SelectedOrder.BOLNo;
        private string poNo = GlobalVariables.SelectedOrder.PONo;
        private string commodity = GlobalVariables.SelectedOrder.Commodity;
        private int pallets = GlobalVariables.SelectedOrder.Pallets;
        /// <summary>
        /// Pieces starts at 0 and is filled by InitializeDetailsAsync from a nullable source.
        /// </summary>
        private int pieces;
        private int shipWeight = GlobalVariables.SelectedOrder.ShipWeight;
        /// <summary>
        /// SignedBy starts as an empty string when the order has none, which UpdateOrder needs when
        /// it calls Replace on it.
        /// </summary>
        private string signedBy = GlobalVariables.SelectedOrder.SignedBy ?? "";
        private string checkComment = GlobalVariables.SelectedOrder.CheckComment;
        private string orderStatus = GlobalVariables.SelectedOrder.OrderStatus;
        #endregion

        // Models APP defined commands
        public Command BackCommand { get; protected set; }
        public Command UpdateCommand { get; protected set; }
        public Command CameraCommand { get; protected set; }

        public OrderDetailViewModel()
        {
            BackCommand = new Command(BackToOrders, () => IsEnabled);
            UpdateCommand = new Command(UpdateOrder, () => IsEnabled);
            CameraCommand = new Command(TakePhoto, () => IsEnabled);

            // InitializeDetailsAsync is async void, so the constructor returns at its first await,
            // and the rest finishes after construction.
            InitializeDetailsAsync();
        }

        // Initial Page Load
        async void InitializeDetailsAsync()
        {
            try
            {
                // A completed order is not edited: the alert is awaited, then the page pops and
                // nothing below runs.
                if (GlobalVariables.SelectedOrder.OrderStatus == "Completed")
                {
                    await Application.Current.MainPage.DisplayAlert("TORSAREX Driver Mobile", "This order is Completed", "OK");
                    await Navigation.PopAsync();
                    return;
                }

                // MoveType "PICK" assigns HidePickPrompts = false, which the setter stores as
                // true; any other move type stores the reverse. So for a pick the getters read
                // HidePickPrompts true and HideDropPrompts false.
                if (GlobalVariables.SelectedOrder.MoveType == "PICK") { HidePickPrompts = false; HideDropPrompts = true; }
                else { HidePickPrompts = true; HideDropPrompts = false; }
                // Imagequality 0 stores HideCamera as false; any other value, including null,
                // stores true.
                if (GlobalVariables.Imagequality == 0) { HideCamera = true; }
                else { HideCamera = false; }

                // Set the orders status to completed, unless it already has a result, and set items picked up to the order default amount
                if ((GlobalVariables.SelectedOrder.OrderStatus != "Completed") && (GlobalVariables.SelectedOrder.OrderStatus != "Refused") && (GlobalVariables.SelectedOrder.OrderStatus != "Over") && (GlobalVariables.SelectedOrder.OrderStatus != "Short") && (GlobalVariables.SelectedOrder.OrderStatus != "Damaged"))
                {
                    // Only the view model's OrderStatus changes here; the global order keeps its
                    // status. Refused, Over, Short and Damaged are left as they are.
                    OrderStatus = "Completed";
                }
                // A null piece count shows as 0; otherwise the nullable value is cast to int.
                if(GlobalVariables.SelectedOrder.Pieces != null)
                {
                    Pieces =  (int)GlobalVariables.SelectedOrder.Pieces;
                }
                else
                {
                    Pieces = 0;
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


        #region ButtonCommands
        // Check results of an order and save to DB and sync driver
        private async void UpdateOrder()
        {
            try
            {
                // IsLoading true fails all three commands' can-execute checks until the finally
                // block.
                IsLoading = true;
                // Create object to add to DB
                ManifestOrder order = new ManifestOrder()
                {
                    InvoiceID = GlobalVariables.SelectedOrder.InvoiceID,
                    OrderID = GlobalVariables.SelectedOrder.OrderID,
                    StopID = GlobalVariables.SelectedOrder.StopID,
                    OrderStatus = OrderStatus,
                    MoveType = MoveType,
                    ArriveTime = GlobalVariables.SelectedStop.ArriveTime,
                    SignedBy = SignedBy.Replace("\"", "`").Replace("'", "`") ?? "",
                    OrderNo = OrderNo.Replace("\"", "`").Replace("'", "`"),
                    Pieces = Pieces,
                    ShipWeight = ShipWeight,
                    CheckDate = DateTime.Now.ToString("M/d/yy"),
                    CheckTime = DateTime.Now.ToString("HH:mm"),
                    CheckCity = GlobalVariables.SelectedStop.StopState + GlobalVariables.SelectedStop.StopCity,
                    CheckComment = (CheckComment ?? "").Replace("\"", "`").Replace("'", "`"),
                    Latitude = "",
                    Longitude = ""
                };
                // ArriveDate is set only when the stop has one, as month/day/four-digit year.
                // CheckCity above joins state and city with no separator: "IL" + "Springfield"
                // gives "ILSpringfield", the same form the manifest records use.
                if (GlobalVariables.SelectedStop.ArriveDate != null) { order.ArriveDate = ((DateTime)GlobalVariables.SelectedStop.ArriveDate).ToString("M/d/yyyy"); }

                // Delete is awaited before save for the same order object, and both finish before
                // the resync.
                await sqlManifestOrder.DeleteItemAsync(order);
                await sqlManifestOrder.SaveItemAsync(order);
                // Resync's result is not checked: the page pops once the call completes, whatever
                // it returned.
                await sqlManifestOrder.Resync(false);
                await Navigation.PopAsync();
            }
            catch (Exception e)
            {
                if (GlobalVariables.DisplayErrors)
                {
                    await Application.Current.MainPage.DisplayAlert("Error", e.Message, "OK");
                }
            }
            finally
            {
                IsLoading = false;
            }
        }


        // Take picture
        private async void TakePhoto()
        {
            try
            {
                // Any permission result other than true ends the command with no message.
                var status = await Utils.CheckPermissions(Permission.Camera);

                if (status != true)
                { return; }
                else
                {
                    // The camera must be available and photo capture supported, or an alert shows
                    // and nothing is taken.
                    if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                    {
                        await Application.Current.MainPage.DisplayAlert("No Camera", "No camera avaialble.", "OK");
                        return;
                    }

                    // Compression quality comes from GlobalVariables.Imagequality, or 10 when it
                    // is null; PhotoSize.MaxWidthHeight with 1000 bounds the longer side of the
                    // image, and the photo is also saved to the device album.
                    var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        Directory = "TORSAREX Driver Mobile",
                        SaveToAlbum = true,
                        CompressionQuality = GlobalVariables.Imagequality ?? 10,
                        CustomPhotoSize = 100,
                        PhotoSize = PhotoSize.MaxWidthHeight,
                        MaxWidthHeight = 1000,
                        DefaultCamera = CameraDevice.Rear
                    });
                    // A null file means no photo came back, as when capture is cancelled; nothing
                    // is stored.
                    if (file == null) { return; }

                    System.IO.Stream stream = file.GetStream();
                    // The whole image is read into one buffer sized to the stream length; the
                    // stream and media file are disposed before encoding.
                    byte[] bytes = new Byte[stream.Length];
                    await stream.ReadAsync(bytes, 0, (int)stream.Length);
                    stream.Dispose();
                    file.Dispose();
                    // Base64 text is about four thirds of the byte size: 300,000 bytes become
                    // 400,000 characters.
                    string base64Data = System.Convert.ToBase64String(bytes);

                    // Each capture adds a new POD row with ScanDate as month/two-digit day/year
                    // and 12-hour time; unlike UpdateOrder, no delete precedes this save.
                    ManifestPhoto mp = new ManifestPhoto()
                    {
                        Base64Data = base64Data,
                        ImageType = "POD",
                        InvoiceID = GlobalVariables.SelectedOrder.InvoiceID,
                        OrderID = GlobalVariables.SelectedOrder.OrderID,
                        OrderNo = GlobalVariables.SelectedOrder.OrderNo,
                        ScanDate = DateTime.Now.ToString("M/dd/yy h:mm tt")
                    };

                    await sqlManifestPhoto.SaveItemAsync(mp);
                    // The success alert shows once the resync completes, whatever Resync returned.
                    await sqlManifestPhoto.Resync(false);
                    await Application.Current.MainPage.DisplayAlert("TORSAREX Driver Mobile", "Image Saved", "OK");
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

        // Return to Orders list page
        private void BackToOrders()
        {
            // PopAsync is not awaited, so the command returns before navigation finishes.
            Navigation.PopAsync();
        }
        #endregion ButtonCommands


        #region Input & Output
        // Raises the PropertyChanged event when property is changed
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        // Create the OnPropertyChanged method to raise the event
        void OnPropertyChanged([CallerMemberName] string name = "")
        {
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
            set { isLoading = value; IsEnabled = !value; OnPropertyChanged(); }
        }

        public bool HidePickPrompts
        {
            get { return hidePickPrompts; }
            // The setter stores the negation: assigning false makes the getter return true.
            set { hidePickPrompts = !value; OnPropertyChanged(); }
        }
        public bool HideDropPrompts
        {
            get { return hideDropPrompts; }
            set { hideDropPrompts = !value; OnPropertyChanged(); }
        }
        public bool HideCamera
        {
            get { return hideCamera; }
            set { hideCamera = !value; OnPropertyChanged(); }
        }
        public string MoveType
        {
            get { return moveType; }
            set { moveType = value; OnPropertyChanged(); }
        }
        public string OrderNo
        {
            get { return orderNo; }
            set { orderNo = value; OnPropertyChanged(); }
        }
        public string BolNo
        {
            get { return bolNo; }
            set { bolNo = value; OnPropertyChanged(); }
        }
        public string PoNo
        {
            get { return poNo; }
            set { poNo = value; OnPropertyChanged(); }
        }
        public string Commodity
        {
            get { return commodity; }
            set { commodity = value; OnPropertyChanged(); }
        }
        public int Pallets
        {
            get { return pallets; }
            set { pallets = value; OnPropertyChanged(); }
        }
        public int Pieces
        {
            get { return pieces; }
            set { pieces = value; OnPropertyChanged(); }
        }
        public int ShipWeight
        {
            get { return shipWeight; }
            set { shipWeight = value; OnPropertyChanged(); }
        }
        public string SignedBy
        {
            get { return signedBy; }
            set { signedBy = value; OnPropertyChanged(); }
        }
        public string CheckComment
        {
            get { return checkComment; }
            set { checkComment = value; OnPropertyChanged(); }
        }
        public string OrderStatus
        {
            get { return orderStatus; }
            set { orderStatus = value; OnPropertyChanged(); }
        }
        #endregion

        /// <summary>
        /// Assigned from outside; the commands and InitializeDetailsAsync use it without a null
        /// check.
        /// </summary>
        public INavigation Navigation { get; set; }
    }
}
