/*
 * Queues stop confirmations in a local SQLite table and uploads them with Resync, which PUTs each
 * row as JSON to the stopConfirmed path for its StopID and deletes the rows the server accepts.
 * Rejected rows remain for another attempt unless canDelete is true. Any exception alerts the user
 * and sets the shared GlobalVariables.LostConnection flag, and a later run that completes without
 * throwing clears it.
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
    public class StopConfirmedRepo
    {
        private SQLiteAsyncConnection conn;
        public string StatusMessage { get; set; }
        LocalStorageRepo localStorage = App.LocalStorageRepo;
        DriverMobile dm = new DriverMobile();

        public StopConfirmedRepo(string dbPath)
        {
            conn = new SQLiteAsyncConnection(dbPath);
            // Not wrapped in a try block, so a failure creating the table propagates out of the
            // constructor.
            conn.CreateTableAsync<StopConfirmed>().Wait();
        }

        public Task<List<StopConfirmed>> GetItemsAsync()
        {
            return conn.Table<StopConfirmed>().ToListAsync();
        }

        public Task<StopConfirmed> GetItemAsync(int id)
        {
            // Looks up by the local StopConfirmedID, while Resync addresses the server by StopID.
            return conn.Table<StopConfirmed>().Where(i => i.StopConfirmedID == id).FirstOrDefaultAsync();
        }

        public Task<int> SaveItemAsync(StopConfirmed item)
        {
            // A zero StopConfirmedID marks a new row, which is inserted so SQLite assigns the ID.
            if (item.StopConfirmedID != 0)
            {
                return conn.UpdateAsync(item);
            }
            else
            {
                return conn.InsertAsync(item);
            }
        }

        public Task<int> DeleteItemAsync(StopConfirmed item)
        {
            return conn.DeleteAsync(item);
        }

        public Task<int> DropTable()
        {
            return conn.DropTableAsync<StopConfirmed>();
        }

        public async Task<bool> Resync(bool canDelete = false)
        {
            // Only the last response decides the result; an empty table returns false without
            // sending a request.
            bool returnSuccess = false;
            try
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Clear();
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", GlobalVariables.AuthCode);
                    client.DefaultRequestHeaders.Add("X-EntityID", GlobalVariables.EntityID);

                    //empty all stop confirmations.
                    foreach (StopConfirmed item in await GetItemsAsync())
                    {
                        var content = new StringContent(JsonConvert.SerializeObject(item), Encoding.UTF8, "application/json");
                        string uri = GlobalVariables.EndPoint + "/stopConfirmed/v2/" + item.StopID;
                        var response = await client.PutAsync(uri, content);

                        if (response.IsSuccessStatusCode)
                        {
                            // Removed only after a success status, so a rejected confirmation is
                            // retried on the next Resync.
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

                    // Cleared only after the whole loop ran without an exception; the alert is
                    // awaited before the flag resets.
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
                // An exception on any row ends the loop, leaving that row and any not yet reached
                // in the table.
                await Application.Current.MainPage.DisplayAlert("Network is unavailable", "Your device has lost network connectivity, once connected try again.", "OK");
                GlobalVariables.LostConnection = true;
                return false;
            }

        }
    }
}
