/*
 * Backs the registration page. The view binds five text fields, the terms check box and three
 * commands, and OnRegister turns them into a registration request. OnRegister first validates the
 * form locally. It then looks up the trimmed, lower-cased company code through
 * LoginViewModel.GetCarrierDataAsync and posts the details as JSON to GlobalVariables.EndPoint
 * plus "/register/v3". IsLoading drives IsEnabled, and IsEnabled re-evaluates every command's
 * CanExecute, so all three buttons stay disabled while a registration runs. Navigation goes
 * through Application.Current.MainPage: success and BackToLogin pop one page, and OpenTerms pushes
 * the Terms page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using Newtonsoft.Json;
using PelnoVo.Classes;
using PelnoVo.Data;
using PelnoVo.Views;
using Xamarin.Forms;

namespace PelnoVo.Models
{
    class RegisterViewModel : INotifyPropertyChanged
    {
        #region Constructor
        /// <summary>
        /// The commands must exist before anything sets IsEnabled, because its setter calls
        /// ChangeCanExecute on all three. The backing field starts true without going through the
        /// setter, so the buttons begin enabled.
        /// </summary>
        public RegisterViewModel()
        {
            OpenTermsCommand = new Command(execute: OpenTerms, canExecute: () => IsEnabled);
            RegisterCommand = new Command(execute: OnRegister, canExecute: () => IsEnabled);
            BackToLoginCommand = new Command(execute: BackToLogin, canExecute: () => IsEnabled);
        }
        #endregion

        #region Properties
        public event PropertyChangedEventHandler PropertyChanged =
            delegate { };
        public Command OpenTermsCommand { get; protected set; }
        public Command RegisterCommand { get; protected set; }
        public Command BackToLoginCommand { get; protected set; }
        LocalStorageRepo localStorage = App.LocalStorageRepo;
        private readonly HttpClient client = new HttpClient();

        private bool isEnabled = true;
        private bool isLoading;
        private string companyCode;
        private string driverID;
        private string controlNo;
        private string password;
        private string confirmPassword;
        private bool termsCheck;

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                isEnabled = value;
                OnPropertyChanged();
                OpenTermsCommand.ChangeCanExecute();
                RegisterCommand.ChangeCanExecute();
                BackToLoginCommand.ChangeCanExecute();
            }
        }

        public bool IsLoading
        {
            get { return isLoading; }
            // Sets IsEnabled before raising its own change, so while loading is true every command
            // reports that it cannot execute. Setting it false in OnRegister's finally re-enables
            // them on every exit path, including the early returns and exceptions.
            set { isLoading = value; IsEnabled = !value; OnPropertyChanged(); }
        }

        public string CompanyCode
        {
            get { return companyCode; }
            set { companyCode = value; OnPropertyChanged(); }
        }

        public string DriverID
        {
            get { return driverID; }
            set { driverID = value; OnPropertyChanged(); }
        }

        public string ControlNo
        {
            get { return controlNo; }
            set { controlNo = value; OnPropertyChanged(); }
        }

        public string Password
        {
            get { return password; }
            set { password = value; OnPropertyChanged(); }
        }

        public string ConfirmPassword
        {
            get { return confirmPassword; }
            set { confirmPassword = value; OnPropertyChanged(); }
        }

        public bool TermsCheck
        {
            get { return termsCheck; }
            set { termsCheck = value; OnPropertyChanged(); }
        }
        #endregion

        #region Methods
        public async void OnRegister()
        {
            try
            {
                IsLoading = true;

                //No fields are empty
                if (string.IsNullOrEmpty(companyCode) || string.IsNullOrEmpty(driverID) || string.IsNullOrEmpty(controlNo) || string.IsNullOrEmpty(password) || string.IsNullOrEmpty(confirmPassword))
                {
                    await Application.Current.MainPage.DisplayAlert("Error", "Please fill in every field.", "OK");
                    return;
                }
                // The checks run in order and each returns after its alert, so only the first
                // failing check is reported. The comparison is ordinal and case-sensitive, and the
                // passwords are never trimmed.
                if (password != confirmPassword)
                {
                    await Application.Current.MainPage.DisplayAlert("Error", "Passwords do not match.", "OK");
                    return;
                }
                if (!termsCheck)
                {
                    await Application.Current.MainPage.DisplayAlert("Error", "Please agree to the Terms and Conditions.", "OK");
                    return;
                }

                //Load carrier data
                List<LocalStorage> list = await localStorage.GetItemsAsync();
                // The company code is trimmed and lower-cased before the lookup, so " ABC " is
                // looked up as "abc". The stored LocalStorage items read just above are passed
                // along with it.
                HttpStatusCode carrierDataStatusCode = await new LoginViewModel().GetCarrierDataAsync(companyCode.Trim().ToLower(), list);
                // Any status other than 200 OK, or CreditHold being true once the lookup returns,
                // ends the attempt with the same warning, and nothing is posted.
                if (carrierDataStatusCode != HttpStatusCode.OK || GlobalVariables.CreditHold)
                {
                    await Application.Current.MainPage.DisplayAlert("Warning", "App is unavailable", "OK");
                    return;
                }

                // UserName and DriverID both come from the trimmed driver ID: " 0042 " gives
                // UserName "0042" and DriverID 42. A driver ID or control number that is not a
                // whole number within int range makes int.Parse throw, which lands in the catch
                // below.
                var parameters = new RegisterData()
                {
                    UserName = driverID.Trim(),
                    Password = password,
                    ConfirmPassword = confirmPassword,
                    DriverID = int.Parse(driverID.Trim()),
                    ControlNo = int.Parse(controlNo.Trim())
                };
                var jsonToSend = new StringContent(JsonConvert.SerializeObject(parameters), Encoding.UTF8, "application/json");
                var response = await client.PostAsync(GlobalVariables.EndPoint + "/register/v3", jsonToSend);

                if (response.IsSuccessStatusCode)
                {
                    await Application.Current.MainPage.DisplayAlert("Registered", "You are registered, Sign On with your Driver ID and password.", "OK");
                    await Application.Current.MainPage.Navigation.PopAsync();
                }
                else
                {
                    // On failure, every entry in the Data dictionary of the exception built from
                    // the response is shown as its own alert. Each alert is awaited, so they
                    // appear one after another.
                    foreach (System.Collections.DictionaryEntry item in LoginViewModel.CreateExceptionFromResponseErrors(response).Data)
                    {
                        await Application.Current.MainPage.DisplayAlert("Unable to Register", item.Value.ToString(), "OK");
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including network and parse failures, are shown only when
                // GlobalVariables.DisplayErrors is set. Otherwise the attempt ends silently and
                // the form keeps what was typed.
                if (GlobalVariables.DisplayErrors)
                {
                    await Application.Current.MainPage.DisplayAlert("Error", ex.Message, "OK");
                }
            }
            finally
            {
                IsLoading = false;
            }
        }

        public void OpenTerms()
        {
            Application.Current.MainPage.Navigation.PushAsync(new Terms());
        }

        public void BackToLogin()
        {
            Application.Current.MainPage.Navigation.PopAsync();
        }

        private void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }
}
