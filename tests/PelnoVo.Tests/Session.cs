using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;
using PelnoVo.Phone;
using PelnoVo.Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelnoVo.Tests
{
    /// <summary>A server stand-in and the stand-in phone running the app against it, in one folder.</summary>
    sealed class Session : IDisposable
    {
        public readonly string Folder = Directory.CreateTempSubdirectory("pelnovo").FullName;
        public readonly int Port = FreePort();
        /// <summary>
        /// Saved at construction so that Dispose can put it back; it is null when TZ was unset.
        /// </summary>
        readonly string zone = Environment.GetEnvironmentVariable("TZ");
        public CarrierServer Server;
        public Phone.Phone Phone;

        /// <summary>
        /// The server has to be running before MarkPaid is called; with paid false, both carriers
        /// stay as the seed file leaves them.
        /// </summary>
        public Session(bool paid = true, string camera = null)
        {
            StartServer();
            if (paid)
            {
                Server.MarkPaid("acme");
                Server.MarkPaid("bolt");
            }
            Restart(camera);
        }

        public string Photos => Path.Combine(Folder, "photos");

        public void StartServer() => Server = CarrierServer.Start(Port, Path.Combine(AppContext.BaseDirectory, "seed.json"), Photos);

        /// <summary>Starts the app again on the same database, as a phone does after it is closed.</summary>
        public void Restart(string camera = null)
        {
            // Phone is null on the first call, from the constructor.
            Phone?.Stop();
            // Every restart uses the same database path, so stored data survives it.
            Phone = PelnoVo.Phone.Phone.Start(Path.Combine(Folder, "app.db3"), "http://127.0.0.1:" + Port + "/client/v1/", camera);
        }

        /// <summary>
        /// Returns the screen after the last command, or null when no command is given.
        /// </summary>
        public string Do(params string[] commands)
        {
            string screen = null;
            foreach (var command in commands)
                screen = Phone.Do(command);
            return screen;
        }

        public string SignOn(string code = "acme", string driver = "101", string password = "truck101") =>
            Do("type Company Code = " + code, "type Driver ID = " + driver, "type Password = " + password, "tap Sign On");

        /// <summary>The driver as the server now holds it.</summary>
        public JObject ServerDriver() => JObject.Parse(Client().GetStringAsync(Server.Url + "/carrier/acme/driver/v3/101").Result);

        /// <summary>A change made on the server, as the office would make it.</summary>
        public void ServerPut(string path, string json) =>
            Client().PutAsync(Server.Url + "/carrier/acme/" + path, new StringContent(json, Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();

        static HttpClient Client()
        {
            var client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("101:truck101")));
            return client;
        }

        /// <summary>Sets the clock's zone so that the phone's time reads 3 pm, until the session ends.</summary>
        public void Afternoon()
        {
            // Adding 36 keeps the remainder positive, so the offset falls between -12 and 11; at
            // 20:00 UTC, (15 - 20 + 36) % 24 - 12 = -5.
            int hours = (15 - DateTime.UtcNow.Hour + 36) % 24 - 12;
            // Etc zones invert the sign, so -5 gives Etc/GMT+5, which is UTC-5, and the local
            // clock reads 15:00.
            Environment.SetEnvironmentVariable("TZ", "Etc/GMT" + (hours > 0 ? "-" : "+") + Math.Abs(hours));
            // Makes TimeZoneInfo.Local read the new TZ instead of a cached zone.
            TimeZoneInfo.ClearCachedData();
        }

        public void Dispose()
        {
            Phone.Stop();
            Server.Stop();
            Environment.SetEnvironmentVariable("TZ", zone);
            TimeZoneInfo.ClearCachedData();
        }

        static int FreePort()
        {
            // Port 0 lets the system choose a free port, which is then read back from the bound
            // endpoint.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
