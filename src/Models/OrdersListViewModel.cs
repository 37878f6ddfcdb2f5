/*
 * Lists the orders of the selected stop and opens an order's detail page on selection. SetListView
 * reloads the driver's data and replaces GlobalVariables.SelectedManifest and
 * GlobalVariables.SelectedStop with the objects that have the same IDs. It then copies that stop's
 * orders into the bound collection. Setting ObjItemSelected stores the order in
 * GlobalVariables.SelectedOrder before pushing OrderDetail.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace PelnoVo.Models
{
    using PelnoVo.Classes;
    using PelnoVo.Views;

    class OrdersListViewModel : INotifyPropertyChanged
    {
        private readonly DriverMobile dm = new DriverMobile();

        private bool isEnabled = true;
        private bool isLoading;

        // Variables used on orderslist page
        public ObservableCollection<Order> orders = new ObservableCollection<Order>();

        // Refresh & ObjItemSelected Commands
        public Command RefreshCommand { get; protected set; }

        public OrdersListViewModel()
        {
            RefreshCommand = new Command(SetListView, () => IsEnabled);
        }

        // Refreshes listview of orders
        public async void SetListView()
        {
            try
            {
                // IsLoading true fails the refresh command's can-execute check until the finally
                // block sets it back.
                IsLoading = true;
                await this.dm.GetDriverInfo(GlobalVariables.Driver.DriverID.ToString());
                foreach (var mani in GlobalVariables.Driver.Manifests)
                {
                    // Matching by ID points the selections at the objects now held in
                    // GlobalVariables.Driver.Manifests; if no ID matches, the previous
                    // SelectedManifest and SelectedStop stay and their orders are listed.
                    if (GlobalVariables.SelectedManifest.ManifestID == mani.ManifestID)
                    {
                        GlobalVariables.SelectedManifest = mani;
                        foreach (var stop in mani.Stops)
                        {
                            // Only stops of the matching manifest are searched; a null
                            // SelectedStop throws into the catch.
                            if (stop.StopID == GlobalVariables.SelectedStop.StopID)
                            {
                                GlobalVariables.SelectedStop = stop;
                            }
                        }
                    }
                }

                // Cleared and refilled in place, so the bound collection instance stays the same;
                // no alert is shown when the stop has no orders.
                orders.Clear();
                foreach (var order in GlobalVariables.SelectedStop.Orders)
                {
                    orders.Add(order);
                }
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

        // Show the selected order detail window
        Order _itemSelected;
        public Order ObjItemSelected
        {
            get { return _itemSelected; }
            set
            {
                // Only a changed value acts; the selection is not cleared on refresh here, so
                // reselecting the order still stored does nothing.
                if (_itemSelected != value)
                {
                    _itemSelected = value;

                    OnPropertyChanged("ObjItemSelected");

                    // SelectedOrder is assigned before OrderDetail is constructed, since
                    // OrderDetailViewModel reads it in its field initializers; a null value only
                    // clears it.
                    GlobalVariables.SelectedOrder = _itemSelected;
                    if (GlobalVariables.SelectedOrder != null)
                    {
                        Navigation.PushAsync(new OrderDetail());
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
