using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace PelnoVo.Models
{
    using PelnoVo.Classes;
    using PelnoVo.Views;

    /// <summary>
    /// View model for the stops of the selected manifest. Selecting a stop stores it in
    /// GlobalVariables.SelectedStop and opens the detail page.
    /// </summary>
    public class StopsListViewModel : INotifyPropertyChanged
    {
        private readonly DriverMobile dm = new DriverMobile();

        private bool isEnabled = true;
        private bool isLoading;

        // Variables used on stopslist page
        public ObservableCollection<Stop> stops = new ObservableCollection<Stop>();

        // Refresh Command
        public Command RefreshCommand { get; protected set; }

        public StopsListViewModel()
        {
            RefreshCommand = new Command(GetManifestData, () => IsEnabled);
        }

        // Reloads the driver from the server, then the list
        public async void GetManifestData()
        {
            try
            {
                IsLoading = true;
                await this.dm.GetDriverInfo(GlobalVariables.Driver.DriverID.ToString());
                foreach (var mani in GlobalVariables.Driver.Manifests)
                {
                    if (GlobalVariables.SelectedManifest.ManifestID == mani.ManifestID)
                    {
                        GlobalVariables.SelectedManifest = mani;
                    }
                }
                SetListView();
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

        // Rebuilds the listview from the selected manifest
        public void SetListView()
        {
            stops.Clear();
            foreach (var stop in GlobalVariables.SelectedManifest.Stops)
            {
                stops.Add(stop);
            }
        }

        // Show the selected stop detail window
        Stop _itemSelected;
        public Stop ObjItemSelected
        {
            get { return _itemSelected; }
            set
            {
                if (_itemSelected != value)
                {
                    _itemSelected = value;

                    OnPropertyChanged("ObjItemSelected");

                    // Assigned before StopDetail is created, because its view model reads it.
                    GlobalVariables.SelectedStop = _itemSelected;
                    if (GlobalVariables.SelectedStop != null)
                    {
                        Navigation.PushAsync(new StopDetail());
                    }
                }
            }
        }

        public INavigation Navigation { get; set; }
        // Raises the PropertyChanged event when property is changed
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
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
    }
}
