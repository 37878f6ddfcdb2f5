/*
 * Queues manifest start records in a local SQLite table and sends them with Resync, which PUTs
 * each row as JSON to the manifeststart path for its ManifestID. When the server accepts a row,
 * Resync marks the matching manifest in GlobalVariables.Driver.Manifests as started, then deletes
 * the local row; rejected rows stay unless canDelete is true. Exceptions set the shared
 * GlobalVariables.LostConnection flag, and a later run that completes clears it with a reconnect
 * alert.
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
    public class StartManifestRepo
    {
        private SQLiteAsyncConnection conn;
        public string StatusMessage { get; set; }
        LocalStorageRepo localStorage = App.LocalStorageRepo;
        DriverMobile dm = new DriverMobile();

        public StartManifestRepo(string dbPath)
        {
            conn = new SQLiteAsyncConnection(dbPath);
            // Blocks until the table exists and does not catch failures, which reach the caller
            // wrapped in an AggregateException.
            conn.CreateTableAsync<ManifestStart>().Wait();
        }

        public Task<List<ManifestStart>> GetItemsAsync()
        {
            return conn.Table<ManifestStart>().ToListAsync();
        }

        public Task<ManifestStart> GetItemAsync(int id)
        {
            // Looks up by the local StartManifestID, not by the ManifestID used in the upload
            // path.
            return conn.Table<ManifestStart>().Where(i => i.StartManifestID == id).FirstOrDefaultAsync();
        }

        public Task<int> SaveItemAsync(ManifestStart item)
        {
            if (item.StartManifestID != 0)
            {
                return conn.UpdateAsync(item);
            }
            else
            {
                return conn.InsertAsync(item);
            }
        }

        public Task<int> DeleteItemAsync(ManifestStart item)
        {
            return conn.DeleteAsync(item);
        }

        public Task<int> DropTable()
        {
            return conn.DropTableAsync<ManifestStart>();
        }

        public async Task<bool> Resync(bool canDelete = false)
        {
            // Reflects only the last row sent: rows answered fail then ok return true although the
            // first is still queued.
            bool returnSuccess = false;
            try
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Clear();
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", GlobalVariables.AuthCode);
                    client.DefaultRequestHeaders.Add("X-EntityID", GlobalVariables.EntityID);

                    //empty all manifest starts.
                    foreach (ManifestStart item in await GetItemsAsync())
                    {
                        var content = new StringContent(JsonConvert.SerializeObject(item), Encoding.UTF8, "application/json");
                        // Keyed by ManifestID, so two queued starts for the same manifest go to
                        // the same path.
                        string uri = GlobalVariables.EndPoint + "/manifeststart/v2/" + item.ManifestID;
                        var response = await client.PutAsync(uri, content);

                        if (response.IsSuccessStatusCode)
                        {
                            // Marks the item's manifest as started. Removing it and adding it
                            // back moves it to the end of the driver's list.
                            Manifest started = GlobalVariables.Driver.Manifests.FirstOrDefault(m => m.ManifestID == item.ManifestID);
                            // When no manifest in the list has this ManifestID, nothing changes in
                            // memory but the local row is still deleted.
                            if (started != null)
                            {
                                GlobalVariables.Driver.Manifests.Remove(started);
                                // The status change is only in memory; nothing here writes the
                                // manifest back to storage or the server.
                                started.ManifestStatus = "Started";
                                GlobalVariables.Driver.Manifests.Add(started);
                            }

                            await DeleteItemAsync(item);
                            returnSuccess = true;
                        }
                        else
                        {
                            returnSuccess = false;
                            if (canDelete == true)
                            {
                                // With canDelete set, a rejected start is discarded, and its
                                // manifest is left unmarked.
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
                // Reached on any exception, including one from the list update or a delete, not
                // only network errors.
                await Application.Current.MainPage.DisplayAlert("Network is unavailable", "Your device has lost network connectivity, once connected try again.", "OK");
                GlobalVariables.LostConnection = true;
                return false;
            }

        }
    }
}
