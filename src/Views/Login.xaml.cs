/*
 * Builds the login page: it binds a LoginViewModel, restores saved values from local storage into
 * the entry fields, and wires the Enter key to move from field to field. The last field's Enter
 * runs the view model's SubmitCommand. Storage is read by a fire-and-forget async call, so the
 * fields may fill in after the constructor returns.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PelnoVo.Models;
using PelnoVo.Data;
using PelnoVo.Views;
using PlatformSwitch = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;
using PelnoVo.Classes;
using System.Collections.Generic;
using Xamarin.Forms.PlatformConfiguration;

namespace PelnoVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Login : ContentPage
    {
        LocalStorageRepo localStorage = App.LocalStorageRepo;

        public Login()
        {
            PlatformSwitch.SetUseSafeArea(On<iOS>(), true);

            LoginViewModel vm = new LoginViewModel();
            BindingContext = vm;
            
            InitializeComponent();

            // Not awaited, since it is async void. Its exceptions are handled inside it rather
            // than reaching the constructor.
            CheckLocalStorage();

            // Pressing Enter moves focus from company code to driver ID to password, and then
            // submits through the same view model used as BindingContext.
            companyCode.Completed += (sender, e) => driverID.Focus();
            driverID.Completed += (sender, e) => password.Focus();
            password.Completed += (sender, e) => vm.SubmitCommand.Execute(null);
        }

        #region CheckLocalStorage
        public async void CheckLocalStorage()
        {
            try
            {
                List<LocalStorage> localStorageItems = await localStorage.GetItemsAsync();

                LocalStorage savedCompanyCode = localStorageItems.Find(x => x.Key == "CarrierCode");

                // The company code is restored whether or not RememberMe is set.
                if (savedCompanyCode != null)
                    companyCode.Text = savedCompanyCode.Value;

                LocalStorage savedRememberMe = localStorageItems.Find(x => x.Key == "RememberMe");
                // Only the exact string "True" counts, so driver ID, password and the switch are
                // restored only then.
                if (savedRememberMe != null && savedRememberMe.Value == "True")
                {
                    LocalStorage savedDriverID = localStorageItems.Find(x => x.Key == "DriverID");
                    if (savedDriverID != null)
                        driverID.Text = savedDriverID.Value;

                    LocalStorage savedPassword = localStorageItems.Find(x => x.Key == "Password");
                    if (savedPassword != null)
                        password.Text = savedPassword.Value;

                    LocalStorage item = localStorageItems.Find(x => x.Key == "RememberMe");
                    if (item != null)
                        rememberMeSwitch.IsToggled = true;
                }

                LocalStorage logofile = localStorageItems.Find(x => x.Key == "Logofile");
                // A missing key or an empty value both fall back to the embedded logo. Any other
                // value is parsed as a URI, and a malformed value throws into the catch below.
                if (string.IsNullOrEmpty(logofile?.Value))
                    logoImage.Source = ImageSource.FromResource("PelnoVo.WelbeRioLogo.png", (System.Reflection.Assembly)null);
                else
                    logoImage.Source = new Uri(logofile.Value);
            }
            catch (Exception ex)
            {
                // When DisplayErrors is off, failures are dropped with no message.
                if (GlobalVariables.DisplayErrors)
                {
                    await Application.Current.MainPage.DisplayAlert("Error", ex.Message, "OK");
                }
            }
        }
        #endregion
    }
}
