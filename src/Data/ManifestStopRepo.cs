/*
 * Holds manifest stop updates in a local SQLite table until Resync sends them. Resync PUTs every
 * stored row as JSON to the manifeststop path for its StopID and removes each accepted row;
 * rejected rows stay unless canDelete is true. On any exception it alerts the user and sets the
 * shared GlobalVariables.LostConnection flag, and a later run that finishes without throwing
 * clears the flag with a reconnect alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using SQLite;
using PelnoVo.Classes;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;

namespace PelnoVo.Data
{
    public class ManifestStopRepo
    {
        private SQLiteAsyncConnection conn;
        public string StatusMessage { get; set; }
        LocalStorageRepo localStorage = App.LocalStorageRepo;
        DriverMobile dm = new DriverMobile();

        public ManifestStopRepo(string dbPath)
        {
            // Any failure opening the database or creating the table is swallowed; the message
            // appears only if GlobalVariables.DisplayErrors is true, and the alert is not awaited.
            try
            {
                conn = new SQLiteAsyncConnection(dbPath);
                conn.CreateTableAsync<ManifestStop>().Wait();
            }
            catch (Exception ex)
            {
                if (GlobalVariables.DisplayErrors == true)
                {
                    Application.Current.MainPage.DisplayAlert("Error", ex.Message, "OK");
                }
            }
            
        }

        public Task<List<ManifestStop>> GetItemsAsync()
        {
            return conn.Table<ManifestStop>().ToListAsync();
        }

        public Task<ManifestStop> GetItemAsync(int id)
        {
            // Looks up by StopID, so it returns the first stored update for a stop, or null if
            // there is none.
            return conn.Table<ManifestStop>().Where(i => i.StopID == id).FirstOrDefaultAsync();
        }

        public Task<int> SaveItemAsync(ManifestStop item)
        {
            // Rows read from the table carry their assigned ID and are updated; new rows with ID 0
            // are inserted.
            if (item.ManifestStopID != 0)
            {
                return conn.UpdateAsync(item);
            }
            else
            {
                return conn.InsertAsync(item);
            }
        }

        public Task<int> DeleteItemAsync(ManifestStop item)
        {
            return conn.DeleteAsync(item);
        }

        public Task<int> DropTable()
        {
            return conn.DropTableAsync<ManifestStop>();
        }

        public async Task<bool> Resync(bool canDelete = false)
        {
            // Ends as the outcome of the last row tried only; for example three rows answered ok,
            // ok, fail return false even though two were uploaded and deleted.
            bool returnSuccess = false;
            try
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Clear();
                    // The Basic auth code and entity ID come from GlobalVariables at call time and
                    // apply to every PUT in the loop.
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", GlobalVariables.AuthCode);
                    client.DefaultRequestHeaders.Add("X-EntityID", GlobalVariables.EntityID);

                    //empty all manifest stops.
                    foreach (ManifestStop item in await GetItemsAsync())
                    {
                        var content = new StringContent(JsonConvert.SerializeObject(item), Encoding.UTF8, "application/json");
                        string uri = GlobalVariables.EndPoint + "/manifeststop/v2/" + item.StopID;
                        var response = await client.PutAsync(uri, content);

                        if (response.IsSuccessStatusCode)
                        {
                            // Deleting only after a success status keeps a rejected update queued
                            // for the next Resync.
                            await DeleteItemAsync(item);
                            returnSuccess = true;
                        }
                        else
                        {
                            returnSuccess = false;
                            if (canDelete == true)
                            {
                                await DeleteItemAsync(item);
                            }
                        }
                    }

                    if (GlobalVariables.LostConnection == true)
                    {
                        await Application.Current.MainPage.DisplayAlert("Reconnected", "You have reestablished internet connection, have fun!", "OK");
                        GlobalVariables.LostConnection = false;
                    }

                    return returnSuccess;
                }
            }
            catch
            {
                await Application.Current.MainPage.DisplayAlert("Network is unavailable", "Your device has lost network connectivity, once connected try again.", "OK");
                GlobalVariables.LostConnection = true;
                return false;
            }

        }
    }
}
