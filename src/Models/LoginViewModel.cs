/*
 * Drives the sign-on screen: it takes a company code, driver ID and password, resolves the
 * carrier's server settings, then posts the credentials and, on success, swaps the main page for
 * the tabbed app. OnSubmit is the single entry point. It records the remember-me choice, then
 * validates and trims the input. It then either reuses carrier settings cached in local storage,
 * when the cached code matches and the last check is under three days old, or calls
 * GetCarrierDataAsync to fetch and cache them, and finally calls SignOn. Both network steps share
 * one HttpClient and publish their results through GlobalVariables, which later pages read.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using PelnoVo.Classes;
using Newtonsoft.Json;
using Xamarin.Forms;
using System.Net.Http;
using System.Net;
using PelnoVo.Data;
using PelnoVo.Views;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace PelnoVo.Models
{
    class LoginViewModel : INotifyPropertyChanged
    {
        #region Constructor
        public LoginViewModel()
        {
            // All three commands share the same IsEnabled gate, so a single flag turns them all
            // off during a submit.
            SubmitCommand = new Command(execute: OnSubmit, canExecute: () => IsEnabled);
            RegisterCommand = new Command(execute: GoToRegister, canExecute: () => IsEnabled);
            FAQCommand = new Command(execute: GoToFAQ, canExecute: () => IsEnabled);
        }

        #endregion

        #region Properties
        public event PropertyChangedEventHandler PropertyChanged =
            delegate { };
        public Command SubmitCommand { get; protected set; }
        public Command RegisterCommand { get; protected set; }
        public Command FAQCommand { get; protected set; }
        LocalStorageRepo localStorage = App.LocalStorageRepo;
        /// <summary>
        /// One client lives as long as the view model, and its DefaultRequestHeaders are shared by
        /// every request. Each network method therefore clears them first, so the Basic credentials
        /// set by SignOn are not sent with a later carrier lookup.
        /// </summary>
        private readonly HttpClient client = new HttpClient();
        private readonly DriverMobile dm = new DriverMobile();

        private bool isEnabled = true;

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
                // Each command must be told to re-check its canExecute; one that isn't told would
                // keep its old enabled state.
                SubmitCommand.ChangeCanExecute();
                RegisterCommand.ChangeCanExecute();
                FAQCommand.ChangeCanExecute();
            }
        }

        private bool isLoading;
        private string companyCode;
        private string driverID;
        private string password;
        private bool rememberMe;

        public bool IsLoading
        {
            get
            {
                return isLoading;
            }
            set
            {
                isLoading = value;
                // Goes through the IsEnabled setter so that all three commands are refreshed along
                // with the flag.
                IsEnabled = !value;
                OnPropertyChanged();
            }
        }

        public string CompanyCode
        {
            get
            {
                return companyCode;
            }
            set
            {
                companyCode = value;
                OnPropertyChanged();
            }
        }

        public string DriverID
        {
            get
            {
                return driverID;
            }
            set
            {
                driverID = value;
                OnPropertyChanged();
            }
        }

        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                password = value;
                OnPropertyChanged();
            }
        }

        public bool RememberMe
        {
            get
            {
                return rememberMe;
            }
            set
            {
                rememberMe = value;
                OnPropertyChanged();
            }
        }

        public string VersionNo
        {
            get { return GlobalVariables.VersionNo; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Runs as a command handler. Any exception is handled only by the catch below, and the
        /// finally re-enables the screen on every path.
        /// </summary>
        public async void OnSubmit()
        {
            try
            {
                IsLoading = true;
                List<Classes.LocalStorage> list = await localStorage.GetItemsAsync();
                // Records the remember-me choice before validation, so the choice is saved even
                // when the login is then rejected. The call is not awaited, so its writes proceed
                // alongside the steps below.
                SetRememberMeAsync(list);

                //No fields are empty
                if (string.IsNullOrEmpty(companyCode) || string.IsNullOrEmpty(driverID) || string.IsNullOrEmpty(password))
                {
                    await Application.Current.MainPage.DisplayAlert("Error", "Invalid Login, double check your credentials and try again.", "OK");
                    IsLoading = false;
                    return;
                }

                // Starts as OK so that the cached-settings path, which makes no request, passes
                // the check after the carrier step.
                HttpStatusCode carrierDataStatusCode = HttpStatusCode.OK;

                //Trim all entries
                companyCode = companyCode.Trim();
                driverID = driverID.Trim();
                password = password.Trim();

                // The cached "AppCode" entry also records which carrier's settings are stored, and
                // it is compared with the lower-cased company code below. If no "LastCreditCheck"
                // entry exists, the cache is used however old it is.
                LocalStorage lastCreditCheck = list.Find(x => x.Key == "AppCode");
                LocalStorage lastCreditCheckDate = list.Find(x => x.Key == "LastCreditCheck");

                if (lastCreditCheckDate != null)
                {
                    // Parse reads back the DateTime.Now.ToString() value written by
                    // GetCarrierDataAsync. Both use the current culture.
                    DateTime dt = DateTime.Parse(lastCreditCheckDate.Value);
                    var diff = DateTime.Now.Subtract(dt);

                    // Age is measured in whole days. A check stored exactly 72 hours ago gives
                    // TotalDays = 3.0, so the cache is ignored and the lookup repeats. At 71 hours
                    // it is still used.
                    if (diff.TotalDays >= 3)
                    {
                        lastCreditCheck = null;
                    }
                }
                //Load carrier data
                if (lastCreditCheck != null && lastCreditCheck.Value == companyCode.ToLower())
                {
                    // GetCarrierDataAsync writes these keys next to AppCode, so they are expected
                    // to be present. A missing one gives null, and reading its Value throws into
                    // the catch below.
                    LocalStorage endpoint = list.Find(x => x.Key == "EndPoint");
                    GlobalVariables.EndPoint = endpoint.Value;

                    GlobalVariables.AppCode = lastCreditCheck.Value;

                    LocalStorage positionmins = list.Find(x => x.Key == "Positionmins");
                    // The int values come back from the strings written with ToString by
                    // GetCarrierDataAsync.
                    GlobalVariables.Positionmins = int.Parse(positionmins.Value);

                    LocalStorage logofile = list.Find(x => x.Key == "Logofile");
                    GlobalVariables.Logofile = logofile.Value;

                    LocalStorage entityID = list.Find(x => x.Key == "EntityID");
                    GlobalVariables.EntityID = entityID.Value;

                    LocalStorage imagequality = list.Find(x => x.Key == "Imagequality");
                    GlobalVariables.Imagequality = int.Parse(imagequality.Value);
                }
                else
                {
                    // On this path GlobalVariables is filled from the lookup response rather than
                    // from the cache.
                    carrierDataStatusCode = await GetCarrierDataAsync(companyCode.ToLower(), list);
                }

                // Also stops when the lookup succeeded but reported a credit hold, because
                // GetCarrierDataAsync sets CreditHold before it returns.
                if (carrierDataStatusCode != HttpStatusCode.OK || GlobalVariables.CreditHold)
                {
                    await Application.Current.MainPage.DisplayAlert("Warning", "App is unavailable", "OK");
                    IsLoading = false;
                    return;
                }

                // SignOn builds its address from GlobalVariables.EndPoint, which one of the two
                // branches above has set.
                HttpStatusCode signOnStatusCode = await SignOn(driverID, password);

                if (signOnStatusCode == HttpStatusCode.OK)
                {
                    // The carrier code is stored only after a successful sign-on.
                    await localStorage.SetItem("CarrierCode", companyCode.ToLower());
                    // MainPage is replaced rather than pushed, so the login page is dropped
                    // instead of staying behind the tabs.
                    Application.Current.MainPage = new MainTabPage();
                }
                else if (signOnStatusCode == HttpStatusCode.Unauthorized)
                {
                    await Application.Current.MainPage.DisplayAlert("Warning", "The credentials given were incorrect, please correct your Sign On credentials and try again.", "OK");
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Warning", "Failure to Sign On, check your internet connection and try again.", "OK");
                }
            }
            catch (Exception ex)
            {
                // When DisplayErrors is off, a failure shows nothing, and the finally only
                // re-enables the screen.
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

        /// <summary>
        /// Returns the status of the login POST, or Gone when no response arrived. On success it
        /// stores the deserialised driver globally. On any other status it turns the response body
        /// into an exception, whose Data entries the catch shows as alerts.
        /// </summary>
        private async Task<HttpStatusCode> SignOn(string username, string password)
        {
            // Gone means "no response". It stays Gone if PostAsync throws before the status is
            // recorded.
            var status = HttpStatusCode.Gone;
            try
            {
                this.client.DefaultRequestHeaders.Clear();

                var routerUrl = GlobalVariables.EndPoint + "/login/v3/" + username;

                // Builds the "username:password" pair in Base64 for Basic authentication and keeps
                // it in AuthCode, where other code can reach it.
                GlobalVariables.AuthCode = Base64Encode(username + ":" + password);

                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", GlobalVariables.AuthCode);

                var parameters = new LoginJSON();

                // Sends the device's local time to the minute, in 24-hour form.
                parameters.localDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                var jsonToSend = new StringContent(JsonConvert.SerializeObject(parameters), Encoding.UTF8, "application/json");

                var response = await this.client.PostAsync(routerUrl, jsonToSend);
                // The status is recorded before the success check. Because of this, OnSubmit can
                // tell a 401 apart from other failures even though the exception is caught here.
                status = response.StatusCode;
                if (!response.IsSuccessStatusCode)
                {
                    // The exception is thrown into this method's own catch, which turns its Data
                    // entries into alerts.
                    throw CreateExceptionFromResponseErrors(response);
                }
                else
                {
                    var responseString = await response.Content.ReadAsStringAsync();
                    GlobalVariables.Driver = JsonConvert.DeserializeObject<Classes.Driver>(responseString);

                    if (GlobalVariables.LostConnection)
                    {
                        await Application.Current.MainPage.DisplayAlert("Reconnected", "You have reestablished internet connection, have fun!", "OK");
                        GlobalVariables.LostConnection = false;
                    }
                }
            }
            catch (Exception e)
            {
                if (e != null)
                {
                    // Each Data entry gives one alert. Keys "message" or int indexes from
                    // CreateExceptionFromResponseErrors show the server's text. Any other key
                    // shows the network alert and sets LostConnection. An exception with no Data
                    // entries shows nothing.
                    foreach (System.Collections.DictionaryEntry item in e.Data)
                    {
                        // Model-state messages are keyed by their index.
                        if (item.Key.ToString() == "message" || item.Key is int)
                        {
                            await Application.Current.MainPage.DisplayAlert("Unable to Sign On", item.Value.ToString(), "OK");
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert("Network is unavailable", "Your device has lost network connectivity, once connected try again.", "OK");
                            GlobalVariables.LostConnection = true;
                        }
                    }
                }
            }
            return status;
        }

        /// <summary>
        /// Reads the body synchronously. It first tries the shape {Message, ModelState}, and each
        /// ModelState entry's messages are joined with ". ", so ["Required","Too short"] becomes
        /// "Required. Too short". If ModelState is absent, the body is read as a flat string
        /// dictionary and copied pair by pair.
        /// </summary>
        public static Exception CreateExceptionFromResponseErrors(HttpResponseMessage response)
        {
            string jsonString = response.Content.ReadAsStringAsync().Result;
            var errorType = new { Message = "", ModelState = new Dictionary<string, string[]>() };
            var anonymousObject = JsonConvert.DeserializeAnonymousType(jsonString, errorType);

            var result = new Exception();

            if (anonymousObject.ModelState != null)
            {
                IEnumerable<string> values = anonymousObject.ModelState.Select(kvp => string.Join(". ", kvp.Value));

                for (int i = 0; i < values.Count(); i++)
                {
                    // Keys are the ints 0, 1, 2…, which SignOn's "is int" test recognises as
                    // messages to show.
                    result.Data.Add(i, values.ElementAt(i));
                }
            }
            else
            {
                //Plain key/value errors, such as an invalid username or password
                var errorMessages = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonString);
                // A body that isn't a flat JSON object of strings makes this throw. Because this
                // method is called inside SignOn's try, that exception reaches SignOn's catch as
                // well.
                foreach (var item in errorMessages)
                {
                    result.Data.Add(item.Key, item.Value);
                }
            }

            return result;
        }

        /// <summary>
        /// Appends the carrier code to CarrierLookup and GETs it. On a 200 response it copies the
        /// carrier's settings into GlobalVariables and local storage. It returns the response
        /// status, or Gone if anything in the block throws.
        /// </summary>
        public async Task<HttpStatusCode> GetCarrierDataAsync(string carrier, List<Classes.LocalStorage> list)
        {
            HttpStatusCode status = HttpStatusCode.Gone;
            try
            {
                // Removes the Authorization header that an earlier SignOn left on the shared
                // client.
                this.client.DefaultRequestHeaders.Clear();

                var companyUrl = GlobalVariables.CarrierLookup + carrier;
                var carrierDataResponse = await this.client.GetAsync(companyUrl);
                status = carrierDataResponse.StatusCode;
                if (carrierDataResponse.StatusCode == HttpStatusCode.OK)
                {
                    var carrierDataResponseString = await carrierDataResponse.Content.ReadAsStringAsync();
                    CarrierData responseData = JsonConvert.DeserializeObject<CarrierData>(carrierDataResponseString);
                    // CreditHold is set before the early return so OnSubmit can see it.
                    GlobalVariables.CreditHold = responseData.CreditHold;
                    // A held carrier is not kept, so the next Sign On asks the lookup again.
                    if (responseData.CreditHold)
                    {
                        return status;
                    }

                    GlobalVariables.EntityID = responseData.EntityID;
                    await localStorage.SetItem("EntityID", responseData.EntityID);

                    GlobalVariables.AppCode = responseData.AppCode;
                    await localStorage.SetItem("AppCode", responseData.AppCode);

                    GlobalVariables.EndPoint = responseData.EndPoint;
                    await localStorage.SetItem("EndPoint", responseData.EndPoint);

                    GlobalVariables.Positionmins = responseData.Positionmins;
                    await localStorage.SetItem("Positionmins", responseData.Positionmins.ToString());

                    GlobalVariables.Logofile = responseData.Logofile;
                    await localStorage.SetItem("Logofile", responseData.Logofile);

                    GlobalVariables.Imagequality = responseData.Imagequality;
                    await localStorage.SetItem("Imagequality", responseData.Imagequality.ToString());

                    // Written last, after all the settings. OnSubmit parses this value to decide
                    // whether the cache is still fresh.
                    await localStorage.SetItem("LastCreditCheck", DateTime.Now.ToString());
                }
                // Reached for any response status, not only OK, since any response shows the
                // connection is back.
                if (GlobalVariables.LostConnection)
                {
                    await Application.Current.MainPage.DisplayAlert("Reconnected", "You have reestablished internet connection, have fun!", "OK");
                    GlobalVariables.LostConnection = false;
                }
            }
            catch
            {
                // Any exception in the block above ends here and is reported as lost connectivity.
                await Application.Current.MainPage.DisplayAlert("Network is unavailable", "Your device has lost network connectivity, once connected try again.", "OK");
                GlobalVariables.LostConnection = true;
                status = HttpStatusCode.Gone;
            }
            return status;
        }

        public void GoToRegister()
        {
            // Pushes the registration page onto the current page's navigation stack. The call is
            // not awaited.
            Application.Current.MainPage.Navigation.PushAsync(new Register());
        }

        /// <summary>
        /// Writes "True" or "False". Only when the choice is true does it also save the driver ID
        /// and password. When it is false, values saved earlier are left in storage.
        /// </summary>
        public async void SetRememberMeAsync(List<LocalStorage> list)
        {
            try
            {
                if (RememberMe)
                {
                    await localStorage.SetItem("RememberMe", "True");
                    await localStorage.SetItem("DriverID", this.driverID);
                    await localStorage.SetItem("Password", this.password);
                }
                else
                {
                    await localStorage.SetItem("RememberMe", "False");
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

        public void GoToFAQ()
        {
            // Device.OpenUri passes the address to the platform, which opens it outside the app.
            Device.OpenUri(new Uri("https://secure.welberio.example/kb/afmmain.aspx?faqid=103"));
        }

        /// <summary>
        /// Encodes the UTF-8 bytes as Base64, so "ab:cd" becomes "YWI6Y2Q=".
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        private void OnPropertyChanged([CallerMemberName] string name = "")
        {
            // CallerMemberName fills in the calling property's name, so a call from the Password
            // setter raises a change for "Password".
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }
}
