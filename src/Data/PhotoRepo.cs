/*
 * Queues photos as Base64 rows in a local SQLite table and uploads them with Resync. Each stored
 * row is PUT as JSON to the manifestphoto path under its own local ManifestPhotoID, and rows the
 * server accepts are deleted; rejected rows stay unless canDelete is true. Exceptions are reported
 * as lost network through the shared GlobalVariables.LostConnection flag, which a later run that
 * finishes clears.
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
    public class PhotoRepo
    {
        private SQLiteAsyncConnection conn;
        public string StatusMessage { get; set; }
        LocalStorageRepo localStorage = App.LocalStorageRepo;
        DriverMobile dm = new DriverMobile();

        public PhotoRepo(string dbPath)
        {
            conn = new SQLiteAsyncConnection(dbPath);
            // Unlike the order and stop repositories, the constructor does not catch errors, so a
            // failure creating the table propagates to the caller.
            conn.CreateTableAsync<ManifestPhoto>().Wait();
        }

        public Task<List<ManifestPhoto>> GetItemsAsync()
        {
            return conn.Table<ManifestPhoto>().ToListAsync();
        }

        public Task<ManifestPhoto> GetItemAsync(int id)
        {
            // Looks up by the local photo ID, the same number Resync puts in the upload path.
            return conn.Table<ManifestPhoto>().Where(i => i.ManifestPhotoID == id).FirstOrDefaultAsync();
        }

        public Task<int> SaveItemAsync(ManifestPhoto item)
        {
            if (item.ManifestPhotoID != 0)
            {
                return conn.UpdateAsync(item);
            }
            else
            {
                return conn.InsertAsync(item);
            }
        }

        public Task<int> DeleteItemAsync(ManifestPhoto item)
        {
            return conn.DeleteAsync(item);
        }

        public Task<int> DropTable()
        {
            return conn.DropTableAsync<ManifestPhoto>();
        }

        public async Task<bool> Resync(bool canDelete = false)
        {
            // The return value tracks only the last photo tried, and an empty table returns false.
            bool returnSuccess = false;
            try
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Clear();
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", GlobalVariables.AuthCode);
                    client.DefaultRequestHeaders.Add("X-EntityID", GlobalVariables.EntityID);

                    //empty all manifest photos.
                    foreach (ManifestPhoto item in await GetItemsAsync())
                    {
                        // The whole image travels in the JSON body as Base64 text, one request per
                        // photo.
                        var content = new StringContent(JsonConvert.SerializeObject(item), Encoding.UTF8, "application/json");
                        string uri = GlobalVariables.EndPoint + "/manifestphoto/v3/" + item.ManifestPhotoID;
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
                                // With canDelete true, a rejected photo is removed locally and not
                                // retried.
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
                // An exception on any photo stops the loop, leaving that photo and all later ones
                // stored.
                await Application.Current.MainPage.DisplayAlert("Network is unavailable", "Your device has lost network connectivity, once connected try again.", "OK");
                GlobalVariables.LostConnection = true;
                return false;
            }

        }
    }
}
