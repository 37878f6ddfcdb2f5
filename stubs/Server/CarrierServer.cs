// Stand-in for the carrier lookup service and each carrier's driver service, which can't be had
// here: one small HTTP server on 127.0.0.1, seeded from seed.json, that keeps what it is sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PelnoVo.Server
{
    public class CarrierServer
    {
        readonly HttpListener listener = new HttpListener();
        readonly JArray carriers;
        readonly HashSet<string> paid = new HashSet<string>();
        readonly string photoDir;

        CarrierServer(int port, string seedFile, string photoDir)
        {
            Url = "http://127.0.0.1:" + port;
            carriers = (JArray)JObject.Parse(File.ReadAllText(seedFile))["carriers"];
            this.photoDir = photoDir;
            listener.Prefixes.Add(Url + "/");
        }

        public string Url { get; }

        /// <summary>The carrier lookup address, to which the app appends the company code.</summary>
        public string Lookup => Url + "/client/v1/";

        public static CarrierServer Start(int port, string seedFile, string photoDir)
        {
            var server = new CarrierServer(port, seedFile, photoDir);
            server.listener.Start();
            Task.Run(server.Listen);
            return server;
        }

        public void Stop() => listener.Close();

        /// <summary>
        /// Billing's answer for a carrier that has paid. Every carrier is held until this is called
        /// in-process; no command, setting or data file calls it.
        /// </summary>
        public void MarkPaid(string code)
        {
            lock (carriers)
                paid.Add(code.ToLowerInvariant());
        }

        async Task Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                var request = context.Request;
                string body = new StreamReader(request.InputStream).ReadToEnd();
                int status;
                object answer;
                lock (carriers)
                    (status, answer) = Handle(request.HttpMethod, request.Url.AbsolutePath.Trim('/').Split('/'), request.Headers, body);
                var bytes = Encoding.UTF8.GetBytes(answer == null ? "" : JsonConvert.SerializeObject(answer));
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        (int, object) Handle(string method, string[] path, System.Collections.Specialized.NameValueCollection headers, string body)
        {
            // GET client/v1/{code}
            if (method == "GET" && path.Length == 3 && path[0] == "client")
            {
                var found = Carrier(path[2]);
                if (found == null)
                    return (404, null);
                var data = (JObject)found.DeepClone();
                data.Remove("Drivers");
                data["EndPoint"] = Url + "/carrier/" + found.Value<string>("AppCode");
                data["CreditHold"] = !paid.Contains(found.Value<string>("AppCode"));
                return (200, data);
            }
            // {EndPoint} is carrier/{code}
            var carrier = path.Length >= 3 && path[0] == "carrier" ? Carrier(path[1]) : null;
            if (carrier == null)
                return (404, null);
            string action = path[2];
            string id = path.Length > 4 ? path[4] : null;
            if (method == "POST" && action == "register")
                return Register(carrier, JObject.Parse(body));
            if (headers["X-EntityID"] != null && headers["X-EntityID"] != carrier.Value<string>("EntityID"))
                return (403, new { message = "Unknown entity." });
            var driver = SignedOn(carrier, headers["Authorization"]);
            if (driver == null)
                return (401, new { message = "The Driver ID or password is incorrect." });
            if ((action == "login" || action == "driver") && id == driver.Value<int>("DriverID").ToString())
                return (200, Listed(driver));
            if (method != "PUT" || id == null)
                return (404, null);
            var sent = JObject.Parse(body);
            var manifests = driver["Manifests"].Children<JObject>();
            var stops = manifests.SelectMany(m => m["Stops"].Children<JObject>());
            JObject target = action switch
            {
                "manifeststart" or "manifestend" => manifests.FirstOrDefault(m => m.Value<string>("ManifestID") == id),
                "manifeststop" or "stopConfirmed" => stops.FirstOrDefault(s => s.Value<string>("StopID") == id),
                "manifestorder" => stops.FirstOrDefault(s => s.Value<string>("StopID") == id)?["Orders"].Children<JObject>().FirstOrDefault(o => o.Value<int>("OrderID") == sent.Value<int>("OrderID")),
                "manifestphoto" => stops.SelectMany(s => s["Orders"].Children<JObject>()).FirstOrDefault(o => o.Value<int>("OrderID") == sent.Value<int>("OrderID")),
                _ => null
            };
            if (target == null)
                return (404, null);
            switch (action)
            {
                case "manifeststart":
                    Apply(target, sent, "TractorNo", "TrailerNo", "BegHub", "BegOdom", "DVIRException", "CheckDate", "CheckTime", "CheckCity", "CheckComment");
                    target["ManifestStatus"] = "Started";
                    break;
                case "manifestend":
                    Apply(target, sent, "TractorNo", "TrailerNo", "EndHub", "EndOdom", "DVIRException", "CheckDate", "CheckTime", "CheckCity", "CheckComment");
                    target["ManifestStatus"] = "Ended";
                    break;
                case "manifeststop":
                    Apply(target, sent, "ArriveDate", "ArriveTime", "DepartDate", "DepartTime", "SignedBy", "CheckDate", "CheckTime", "CheckCity", "CheckComment", "StopStatus");
                    break;
                case "stopConfirmed":
                    Apply(target, sent, "DriverConfirmed", "CheckDate", "CheckTime", "CheckComment");
                    break;
                case "manifestorder":
                    Apply(target, sent, "OrderStatus", "SignedBy", "OrderNo", "Pieces", "ShipWeight", "CheckDate", "CheckTime", "CheckCity", "CheckComment");
                    break;
                case "manifestphoto":
                    byte[] image = Convert.FromBase64String(sent.Value<string>("Base64Data"));
                    Directory.CreateDirectory(photoDir);
                    string name = sent.Value<string>("ImageType") + "_" + sent.Value<string>("OrderNo") + "_" + DateTime.Now.Ticks + (image.Take(4).SequenceEqual(new byte[] { 0x89, 0x50, 0x4E, 0x47 }) ? ".png" : ".jpg");
                    File.WriteAllBytes(Path.Combine(photoDir, name), image);
                    break;
            }
            return (200, null);
        }

        JObject Carrier(string code) => carriers.Children<JObject>().FirstOrDefault(c => string.Equals(c.Value<string>("AppCode"), code, StringComparison.OrdinalIgnoreCase));

        /// <summary>The driver whose Basic credentials these are, if the driver has a password.</summary>
        static JObject SignedOn(JObject carrier, string authorization)
        {
            if (authorization == null || !authorization.StartsWith("Basic "))
                return null;
            string[] pair;
            try
            {
                pair = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6))).Split(':', 2);
            }
            catch (FormatException)
            {
                return null;
            }
            return carrier["Drivers"].Children<JObject>().FirstOrDefault(d =>
                pair.Length == 2 && d.Value<int>("DriverID").ToString() == pair[0] && d.Value<string>("Password") != null && d.Value<string>("Password") == pair[1]);
        }

        /// <summary>The driver as the app gets it: no password, no ended manifests.</summary>
        static JObject Listed(JObject driver)
        {
            var copy = (JObject)driver.DeepClone();
            copy.Remove("Password");
            copy["Manifests"] = new JArray(copy["Manifests"].Children<JObject>().Where(m => m.Value<string>("ManifestStatus") != "Ended"));
            return copy;
        }

        static (int, object) Register(JObject carrier, JObject sent)
        {
            var modelState = new Dictionary<string, string[]>();
            var driver = carrier["Drivers"].Children<JObject>().FirstOrDefault(d => d.Value<int>("DriverID") == sent.Value<int>("DriverID"));
            if (driver == null || driver.Value<int>("MobileControlNo") != sent.Value<int>("ControlNo"))
                modelState["model.ControlNo"] = new[] { "The Driver ID and Control Number do not match." };
            if (string.IsNullOrEmpty(sent.Value<string>("Password")) || sent.Value<string>("Password") != sent.Value<string>("ConfirmPassword"))
                modelState["model.ConfirmPassword"] = new[] { "The password and confirmation password do not match." };
            if (modelState.Count > 0)
                return (400, new { Message = "The request is invalid.", ModelState = modelState });
            driver["Password"] = sent.Value<string>("Password");
            driver["UserName"] = sent.Value<string>("UserName");
            return (200, null);
        }

        static void Apply(JObject target, JObject sent, params string[] fields)
        {
            foreach (var field in fields.Where(sent.ContainsKey))
                target[field] = sent[field];
        }
    }
}
