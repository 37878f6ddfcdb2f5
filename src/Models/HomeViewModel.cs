/*
 * Exposes the signed-in driver's contact details and the app version to a home page through data
 * binding, along with a command that opens a help page outside the app. The driver fields are
 * copied from GlobalVariables.Driver once, when the instance is built, so later changes to that
 * global are not seen unless these setters are called. IsLoading drives IsEnabled, which in turn
 * makes the command re-check whether it can run, so the command is disabled while loading.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace PelnoVo.Models
{
    class HomeViewModel : INotifyPropertyChanged
    {
        #region Properties
        /// <summary>
        /// Starting with an empty delegate means the event always has at least one handler, even
        /// before a page subscribes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged =
            delegate { };
        public Command FAQCommand { get; protected set; }

        private bool isEnabled = true;
        private bool isLoading;
        /// <summary>
        /// Field initialisers run before the constructor body, so GlobalVariables.Driver must
        /// already hold the signed-in driver when this view model is created.
        /// </summary>
        private string driverName = GlobalVariables.Driver.DriverName;
        private string driverAddress = GlobalVariables.Driver.DriverAddress;
        private string driverCity = GlobalVariables.Driver.DriverCity;
        private string driverState = GlobalVariables.Driver.DriverState;
        private string driverZip = GlobalVariables.Driver.DriverZip;
        private string homePhone = GlobalVariables.Driver.HomePhone;
        private string driverEmail = GlobalVariables.Driver.DriverEmail;

        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                isEnabled = value;
                OnPropertyChanged();
                // ChangeCanExecute makes bound controls call the canExecute lambda again, and that
                // lambda reads IsEnabled. FAQCommand is assigned in the constructor, which runs
                // before any binding can reach this setter.
                FAQCommand.ChangeCanExecute();
            }
        }
        public bool IsLoading
        {
            get
            {
                return isLoading;
            }
            set
            {
                isLoading = value;
                // Loading and enabled are kept opposite: setting IsLoading to true goes through
                // the IsEnabled setter, which disables the command.
                IsEnabled = !value;
                OnPropertyChanged();
            }
        }

        #region Driver Details
        public string DriverName
        {
            get
            {
                return driverName;
            }
            set
            {
                driverName = value;
                OnPropertyChanged();
            }
        }

        public string DriverAddress
        {
            get
            {
                return driverAddress;
            }
            set
            {
                driverAddress = value;
                OnPropertyChanged();
            }
        }

        public string DriverCity
        {
            get
            {
                return driverCity;
            }
            set
            {
                driverCity = value;
                OnPropertyChanged();
            }
        }

        public string DriverState
        {
            get
            {
                return driverState;
            }
            set
            {
                driverState = value;
                OnPropertyChanged();
            }
        }

        public string DriverZip
        {
            get
            {
                return driverZip;
            }
            set
            {
                driverZip = value;
                OnPropertyChanged();
            }
        }

        public string HomePhone
        {
            get
            {
                return homePhone;
            }
            set
            {
                homePhone = value;
                OnPropertyChanged();
            }
        }

        public string DriverEmail
        {
            get
            {
                return driverEmail;
            }
            set
            {
                driverEmail = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Read-only, with no change notification, so a binding shows whatever the global holds
        /// when it reads the value.
        /// </summary>
        public string VersionNo
        {
            get { return GlobalVariables.VersionNo; }
        }
        #endregion

        #endregion
        public HomeViewModel()
        {
            // The canExecute closure reads IsEnabled each time it is called, not once at
            // construction.
            FAQCommand = new Command(execute: GoToFAQ, canExecute: () => IsEnabled);
        }

        public void GoToFAQ()
        {
            // Device.OpenUri passes the address to the platform, which opens it outside the app.
            Device.OpenUri(new Uri("https://secure.welberio.example/kb/afmmain.aspx?faqid=103"));
        }

        /// <summary>
        /// CallerMemberName fills in the caller's name, so a call from the DriverCity setter raises
        /// a change for "DriverCity".
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
