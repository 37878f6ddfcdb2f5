/*
 * Fills the manifest list for the current driver and turns a list selection into navigation.
 * SetListView fetches driver info, copies GlobalVariables.Driver.Manifests into the bound
 * collection and warns when that collection is empty, holding IsLoading true meanwhile. Setting
 * ObjItemSelected stores the manifest in GlobalVariables.SelectedManifest and pushes
 * ManifestDetail.
 */
using PelnoVo.Data;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace PelnoVo.Models
{
    using PelnoVo.Classes;
    using PelnoVo.Views;

    public class ManifestListViewModel : INotifyPropertyChanged
    {
        private readonly DriverMobile dm = new DriverMobile();

        private bool isEnabled = true;
        private bool isLoading;

        // Variables for manifestlist page
        public ObservableCollection<Manifest> manifests = new ObservableCollection<Manifest>();

        // Refresh Command
        public Command RefreshCommand { get; protected set; }

        public ManifestListViewModel()
        {
            RefreshCommand = new Command(SetListView, () => IsEnabled);
        }

        public async void SetListView()
        {
            try
            {
                // IsLoading true turns IsEnabled off, so the refresh command's can-execute check
                // fails until the finally block resets it.
                IsLoading = true;

                // Clearing the selection first means tapping the same manifest after a refresh
                // counts as a change and navigates again; the null assignment also clears
                // SelectedManifest without navigating.
                ObjItemSelected = null;
                await this.dm.GetDriverInfo(GlobalVariables.Driver.DriverID.ToString());

                // The collection is cleared and refilled item by item, so the same instance stays
                // bound and raises change events.
                manifests.Clear();
                foreach (var manifest in GlobalVariables.Driver.Manifests)
                {
                    manifests.Add(manifest);
                }
             
            if (manifests.Count <= 0) { await Application.Current.MainPage.DisplayAlert("No Manifests", "No Manifests at this time, check again later.", "OK"); }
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
        Manifest _itemSelected;
        public Manifest ObjItemSelected
        {
            get { return _itemSelected; }
            set
            {
                // Only a different value acts; reassigning the current manifest does nothing.
                if (_itemSelected != value)
                {
                    _itemSelected = value;

                    OnPropertyChanged("ObjItemSelected"); //Show the manifest detail page on selection

                    // SelectedManifest is assigned before ManifestDetail is constructed;
                    // ManifestDetailViewModel reads it in its field initializers.
                    GlobalVariables.SelectedManifest = _itemSelected;
                    if (GlobalVariables.SelectedManifest != null)
                    {
                        Navigation.PushAsync(new ManifestDetail());
                    }
                }
            }
        }

        public INavigation Navigation { get; set; }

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
    }
}
