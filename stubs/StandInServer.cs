// Stand-in for the Wi-Fi Sensor Cloud API server, which can't be had here.
// It is not the real server: it answers, on a localhost address, exactly the requests that
// WSC_API sends, from the small JSON data file given to it (wsc-data.json by default), kept in
// memory while it runs. One user, no storage; a setting takes effect as soon as it is sent.
// Start: mono WSCStandIn.exe [address] [data file]   (a plain exe on Windows)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WSCStandIn
{
    public class StandInServer
    {
        // The address that the program's App.config names as apiServerAddress.
        public const string DefaultAddress = "http://localhost:8780/";

        // The alarm settings that the data keeps in each channel beside its label, type and unit.
        static readonly string[] AlarmFields = { "lowAlarmOn", "highAlarmOn", "lowAlarmLevel", "highAlarmLevel", "alarmTriggerDelay", "alarmHold" };

        readonly HttpListener listener = new HttpListener();
        readonly string basePath;
        readonly JObject data;

        public StandInServer(string address, string dataFile)
        {
            listener.Prefixes.Add(address);
            basePath = new Uri(address).AbsolutePath;
            data = JObject.Parse(File.ReadAllText(dataFile));
        }

        static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : DefaultAddress;
            string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wsc-data.json");
            StandInServer server = new StandInServer(address, dataFile);
            server.listener.Start();
            Console.WriteLine("Wi-Fi Sensor Cloud stand-in listening on " + address);
            server.Serve();
        }

        /// <summary>
        /// Starts answering requests on a background thread.
        /// </summary>
        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // the listener was stopped
                }
                Answer(context);
            }
        }

        void Answer(HttpListenerContext context)
        {
            int status = 200;
            JToken reply;
            try
            {
                lock (data) reply = Handle(context.Request);
            }
            catch (RequestException e)
            {
                status = e.Status;
                reply = new JObject(new JProperty("Message", e.Message));
            }
            catch (Exception e)
            {
                status = 400;
                reply = new JObject(new JProperty("Message", "Bad request: " + e.Message));
            }
            byte[] body = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        JToken Handle(HttpListenerRequest request)
        {
            // Query parameters and, for a POST, the JSON body's members
            JObject args = new JObject();
            foreach (string key in request.QueryString.AllKeys.Where(k => k != null))
                args[key] = request.QueryString[key];
            if (request.HttpMethod == "POST")
                using (StreamReader reader = new StreamReader(request.InputStream))
                    args.Merge(JObject.Parse(reader.ReadToEnd()));

            string path = request.Url.AbsolutePath.Substring(basePath.Length);
            JObject user = (JObject)data["user"];

            if ((string)args["APIToken"] != (string)data["APIToken"])
                throw new RequestException(401, "Wrong APIToken");
            if (path == "Users.svc/login")
            {
                if ((string)args["email"] != (string)user["email"] || (string)args["password"] != (string)user["password"])
                    throw new RequestException(401, "Wrong e-mail address or password");
                return new JObject(new JProperty("GUID", user["GUID"]), new JProperty("name", user["name"]));
            }
            if (args["userGUID"] != null && (string)args["userGUID"] != (string)user["GUID"])
                throw new RequestException(401, "Unknown userGUID");

            switch (path)
            {
                case "Users.svc/AccountSummary":
                    return data["account"];
                case "Locations.svc/UserLocations":
                    return data["location"];
                case "Locations.svc/Devices":
                    return new JArray(Devices().Where(d => (string)d["locationGUID"] == (string)args["locationGUID"]).Select(DeviceView));
                case "Devices.svc/AlarmSettings":
                    return new JArray(KnownSensor(args)["channels"].Select(c => new JObject(AlarmFields.Select(f => new JProperty(f, c[f])))));
                case "Devices.svc/Sessions":
                    JObject device = KnownSensor(args);
                    return new JArray(Ordered(data["sessions"].Where(s => (string)s["sensorGUID"] == (string)device["GUID"])
                        .Select(s => SessionView((JObject)s, device)), "firstReading", args));
                case "Sessions.svc/Readings":
                    JToken session = data["sessions"].FirstOrDefault(s => (string)s["GUID"] == (string)args["sessionGUID"]);
                    if (session == null)
                        throw new RequestException(404, "Unknown session");
                    IEnumerable<JToken> readings = Ordered(session["readings"], "datetime", args).Skip((int)args["startRow"]);
                    return new JArray((int)args["rows"] > 0 ? readings.Take((int)args["rows"]) : readings);
                case "Lookups.svc/SampleRates":
                case "Lookups.svc/TransmissionPeriods":
                case "Lookups.svc/AlarmDelays":
                    return data["lookups"][path.Substring("Lookups.svc/".Length)];
                case "Devices.svc/UpdateDeviceName":
                    return Update(args, d => d["name"] = args["deviceName"]);
                case "Devices.svc/UpdateSampleRate":
                    return Update(args, d => d["sampleRate"] = args["sampleRate"]);
                case "Devices.svc/UpdateTransmissionPeriod":
                    return Update(args, d => d["transmissionPeriod"] = args["transmissionPeriod"]);
                case "Devices.svc/UpdateAlarmSettings":
                    return Update(args, d =>
                    {
                        for (int i = 0; i < d["channels"].Count(); i++)
                            ((JObject)d["channels"][i]).Merge(args["alarmSettings"][i]);
                    });
                case "Devices.svc/ApplySettings":
                    return Update(args, d => { });
                case "Devices.svc/ResetAlarm":
                    return Update(args, d => d["inAlarm"] = false);
            }
            throw new RequestException(404, "Unknown request " + path);
        }

        IEnumerable<JObject> Devices()
        {
            return data["devices"].Cast<JObject>();
        }

        // The window names a sensor by its GUID, or by its MACAddress for the general settings.
        JObject Sensor(JObject args)
        {
            string sensor = (string)args["sensorGUID"];
            return Devices().FirstOrDefault(d => (string)d["GUID"] == sensor || (string)d["MACAddress"] == sensor);
        }

        JObject KnownSensor(JObject args)
        {
            JObject device = Sensor(args);
            if (device == null)
                throw new RequestException(404, "Unknown sensor");
            return device;
        }

        JToken Update(JObject args, Action<JObject> change)
        {
            JObject device = Sensor(args);
            if (device == null)
                return false;
            change(device);
            return true;
        }

        static IEnumerable<JToken> Ordered(IEnumerable<JToken> items, string dateField, JObject args)
        {
            IEnumerable<JToken> ordered = items.OrderBy(i => (DateTime)i[dateField]);
            return (string)args["descendingDateOrder"] == "true" ? ordered.Reverse() : ordered;
        }

        // A device as Locations.svc/Devices shows it: its channels carry the alarm levels only.
        static JObject DeviceView(JObject device)
        {
            JObject view = (JObject)device.DeepClone();
            foreach (JObject channel in view["channels"])
                foreach (string field in AlarmFields.Where(f => !f.EndsWith("Level")))
                    channel.Remove(field);
            return view;
        }

        static JObject SessionView(JObject session, JObject device)
        {
            JToken readings = session["readings"];
            return new JObject(
                new JProperty("GUID", session["GUID"]),
                new JProperty("MACAddress", device["MACAddress"]),
                new JProperty("noOfReadings", readings.Count()),
                new JProperty("deviceName", device["name"]),
                new JProperty("timeZone", session["timeZone"]),
                new JProperty("timeZoneOffset", session["timeZoneOffset"]),
                new JProperty("firstReading", readings.Min(r => (DateTime)r["datetime"])),
                new JProperty("lastReading", readings.Max(r => (DateTime)r["datetime"])),
                new JProperty("channels", DeviceView(device)["channels"]));
        }
    }

    class RequestException : Exception
    {
        public readonly int Status;

        public RequestException(int status, string message) : base(message)
        {
            Status = status;
        }
    }
}
