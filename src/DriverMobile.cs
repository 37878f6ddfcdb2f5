using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PelnoVo.Classes;
using Xamarin.Forms;

namespace PelnoVo
{
    /// <summary>
    /// Loads the signed-on driver from the carrier's service and sends the queued uploads.
    /// </summary>
    public class DriverMobile
    {
        /// <summary>
        /// Fetches the driver with manifests, stops and orders into GlobalVariables.Driver. A
        /// refused fetch leaves the driver as it was.
        /// </summary>
        public async Task GetDriverInfo(string driverID)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Clear();
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", GlobalVariables.AuthCode);
                    client.DefaultRequestHeaders.Add("X-EntityID", GlobalVariables.EntityID);

                    var response = await client.GetAsync(GlobalVariables.EndPoint + "/driver/v3/" + driverID);
                    if (response.IsSuccessStatusCode)
                    {
                        GlobalVariables.Driver = JsonConvert.DeserializeObject<Driver>(await response.Content.ReadAsStringAsync());
                    }

                    if (GlobalVariables.LostConnection)
                    {
                        await Application.Current.MainPage.DisplayAlert("Reconnected", "You have reestablished internet connection, have fun!", "OK");
                        GlobalVariables.LostConnection = false;
                    }
                }
            }
            catch
            {
                await Application.Current.MainPage.DisplayAlert("Network is unavailable", "Your device has lost network connectivity, once connected try again.", "OK");
                GlobalVariables.LostConnection = true;
            }
        }

        /// <summary>
        /// Sends every queue in turn; stops at the first that finds the network gone, so the
        /// driver is told once.
        /// </summary>
        public async void ResyncAllTables(bool canDelete)
        {
            Func<bool, Task<bool>>[] queues =
            {
                App.StartManifestRepo.Resync, App.StopConfirmedRepo.Resync, App.ManifestStopRepo.Resync,
                App.ManifestOrderRepo.Resync, App.PhotoRepo.Resync, App.EndManifestRepo.Resync
            };
            foreach (var resync in queues)
            {
                await resync(canDelete);
                if (GlobalVariables.LostConnection)
                {
                    return;
                }
            }
        }
    }
}
