/*
 * Queues manifest order updates in a local SQLite table and uploads them later. Callers store rows
 * through SaveItemAsync; Resync reads every stored row, PUTs each one as JSON to the server path
 * for its StopID, and deletes each row the server accepts, keeping rejected ones unless canDelete
 * is true. Resync also sets the static GlobalVariables.LostConnection flag on any exception and
 * clears it, with a reconnect alert, after a run that does not throw.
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
    public class ManifestOrderRepo
    {
        private SQLiteAsyncConnection conn;
        public string StatusMessage { get; set; }
        LocalStorageRepo localStorage = App.LocalStorageRepo;
        DriverMobile dm = new DriverMobile();

        public ManifestOrderRepo(string dbPath)
        {
            // Exceptions from opening the connection or creating the table are caught, not
            // rethrown, and shown only when GlobalVariables.DisplayErrors is true.
            try
            {
                conn = new SQLiteAsyncConnection(dbPath);
                conn.CreateTableAsync<ManifestOrder>().Wait();
            }
            catch (Exception ex)
            {
                //error
                if (GlobalVariables.DisplayErrors == true)
                {
                    // Not awaited, so the constructor returns without waiting for the alert.
                    Application.Current.MainPage.DisplayAlert("Error", ex.Message, "OK");
                }
            }
            
        }

        public Task<List<ManifestOrder>> GetItemsAsync()
        {
            return conn.Table<ManifestOrder>().ToListAsync();
        }

        public Task<ManifestOrder> GetItemAsync(int id)
        {
            // Matches on StopID rather than the row key, returning the first row for that stop or
            // null when none exists.
            return conn.Table<ManifestOrder>().Where(i => i.StopID == id).FirstOrDefaultAsync();
        }

        public Task<int> SaveItemAsync(ManifestOrder item)
        {
            // A zero ID means the row was never inserted; inserting lets SQLite assign the key.
            if (item.ManifestOrderID != 0)
            {
                return conn.UpdateAsync(item);
            }
            else
            {
                return conn.InsertAsync(item);
            }
        }

        public Task<int> DeleteItemAsync(ManifestOrder item)
        {
            return conn.DeleteAsync(item);
        }

        public Task<int> DropTable()
        {
            return conn.DropTableAsync<ManifestOrder>();
        }

        /// <summary>
        /// returnSuccess is overwritten by every response, so the result reflects only the last
        /// row: rows answered ok then fail give false, fail then ok give true, and an empty table
        /// gives false.
        /// </summary>
        public async Task<bool> Resync(bool canDelete = false)
        {
            bool returnSuccess = false;
            try
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Clear();
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", GlobalVariables.AuthCode);
                    client.DefaultRequestHeaders.Add("X-EntityID", GlobalVariables.EntityID);

                    //empty all manifest orders.
                    foreach (ManifestOrder item in await GetItemsAsync())
                    {
                        var content = new StringContent(JsonConvert.SerializeObject(item), Encoding.UTF8, "application/json");
                        string uri = GlobalVariables.EndPoint + "/manifestorder/v3/" + item.StopID;
                        // Rows are sent one at a time; if any request throws, the loop stops and
                        // every row not yet deleted stays for the next run.
                        var response = await client.PutAsync(uri, content);

                        if (response.IsSuccessStatusCode)
                        {
                            await DeleteItemAsync(item);
                            returnSuccess = true;
                        }
                        else
                        {
                            returnSuccess = false;
                            if (canDelete == true)
                            {
                                // With canDelete set, a rejected row is dropped as well and will
                                // not be sent again.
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
                // Any exception, including one from a local delete, is reported as lost network,
                // and the flag makes the next run that completes show the reconnect alert.
                await Application.Current.MainPage.DisplayAlert("Network is unavailable", "Your device has lost network connectivity, once connected try again.", "OK");
                GlobalVariables.LostConnection = true;
                return false;
            }

        }
    }
}
