/*
 * Keeps end-of-manifest records in a local SQLite table and later uploads them to a web service.
 * The constructor opens the connection and creates the table before returning, so the other
 * methods can be used right away. SaveItemAsync chooses between insert and update from the key.
 * Resync reads every stored record, sends each one with a PUT, and deletes the local copy when the
 * server accepts it. It tracks connectivity through a shared lost-connection flag.
 */
using PelnoVo.Classes;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PelnoVo.Data
{
    public class EndManifestRepo
    {
        SQLiteAsyncConnection conn;

        public string StatusMessage { get; set; }
        private LocalStorageRepo localStorage = App.LocalStorageRepo;
        private readonly DriverMobile dm = new DriverMobile();
        public EndManifestRepo(string dbPath)
        {
            conn = new SQLiteAsyncConnection(dbPath);
            // Wait() blocks the constructor until the table exists; CreateTableAsync leaves an
            // existing table in place.
            conn.CreateTableAsync<ManifestEnd>().Wait();
        }

        public Task<List<ManifestEnd>> GetItemsAsync()
        {
            return conn.Table<ManifestEnd>().ToListAsync();
        }

        public Task<ManifestEnd> GetItemAsync(int id)
        {
            return conn.Table<ManifestEnd>().Where(i => i.EndManifestID == id).FirstOrDefaultAsync();
        }

        public Task<int> SaveItemAsync(ManifestEnd item)
        {
            // A zero EndManifestID marks a row not yet saved; any other value updates the row with
            // that key.
            if (item.EndManifestID != 0)
            {
                return conn.UpdateAsync(item);
            }
            else
            {
                return conn.InsertAsync(item);
            }
        }

        public Task<int> DeleteItemAsync(ManifestEnd item)
        {
            return conn.DeleteAsync(item);
        }

        public Task<int> DropTable()
        {
            return conn.DropTableAsync<ManifestEnd>();
        }

        public async Task<bool> Resync(bool canDelete = false)
        {
            // This holds the outcome of the last record only. If the first PUT succeeds and the
            // second fails, Resync returns false. With no stored records it stays false.
            bool returnSuccess = false;
            try
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Clear();
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", GlobalVariables.AuthCode);
                    client.DefaultRequestHeaders.Add("X-EntityID", GlobalVariables.EntityID);
                    List<ManifestEnd> items = await GetItemsAsync();
                    foreach (ManifestEnd item in items)
                    {
                        string uri = GlobalVariables.EndPoint + "/manifestend/v2/" + item.ManifestID;
                        StringContent content = new StringContent(JsonConvert.SerializeObject(item), Encoding.UTF8, "application/json");
                        HttpResponseMessage response = await client.PutAsync(uri, content);
                        if (response.IsSuccessStatusCode == true)
                        {
                            // This drops the matching manifest from the in-memory driver list. If
                            // none matches, Remove receives null and returns false.
                            GlobalVariables.Driver.Manifests.Remove(GlobalVariables.Driver.Manifests.FirstOrDefault(m => m.ManifestID == item.ManifestID));
                            await DeleteItemAsync(item);
                            returnSuccess = true;
                        }
                        else
                        {
                            returnSuccess = false;
                            // Without canDelete, a rejected record stays stored and is sent again
                            // on the next Resync.
                            if(canDelete)
                            {
                                await DeleteItemAsync(item);
                            }
                            
                        }
                    }
                    // The alert appears only after an earlier Resync failed and set the flag in
                    // the catch block.
                    if (GlobalVariables.LostConnection)
                    {
                        await Application.Current.MainPage.DisplayAlert("Reconnected", "You have reestablished internet connection, have fun!", "OK");
                        GlobalVariables.LostConnection = false;
                    }

                    return returnSuccess;
                }
            }
            catch
            {
                // Any exception, including one from the local database, is treated as a lost
                // network.
                await Application.Current.MainPage.DisplayAlert("Network is unavailable", "Your device has lost network connectivity, once connected try again.", "OK");
                GlobalVariables.LostConnection = true;
                return false;
            }

        }
    }

}
