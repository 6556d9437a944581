using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.IO;
using System.Dynamic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using RESTfulInterface;
using System.Windows;

namespace WiFiSensorCloudAPITest
{
    /// <summary>
    /// The WSC_API class coordinates the requests between the API for Wi-Fi Sensor Cloud
    /// and the user interface.
    /// It forms but one part of the system that was implemented to demonstrate the
    /// functionality of the API.
    /// </summary>

    public class WSC_API
    {
        private RESTfulClient restClient;
        private string APIServerAddress;
        // The APIToken uniquely identifies the App which has registered with the server for use
        // of the Wi-Fi Sensor Cloud API.
        // If a different server or a different App is used, the APIToken must be different.
        // This particular version is for demonstrating the functionality of the server only.
        // If used with a different server address, calls to the API will fail with 
        // messages saying wrong ApiKey.
        
        private string apiToken = "YOUR_API_TOKEN";
        // userGUID identifies the user for all API calls and is contained in all
        // successful login responses.
        private string userGUID;
        // requestResult stores the result of the last API request to display in the user interface.
        private string requestResult;
        // userName is the name of the user as set in the WiFi Sensor Cloud - it can be anything
        // the user likes. It is shown in the login response.
        public string userName;
        private bool loginStatus;

        /// <summary>
        /// Throws ArgumentNullException for an empty server address or token. The token given here
        /// replaces the field's initial value.
        /// </summary>
        public WSC_API(string serverAddress, string token)
        {
            loginStatus = false;

            // Check inputs are valid

            // Check that the server address is valid
            if (!string.IsNullOrEmpty(serverAddress))
            {
                APIServerAddress = serverAddress;
            }
            else
            {
                throw new ArgumentNullException("Server Address");
            }

            // Check the API token is valid
            if (!string.IsNullOrEmpty(token))
            {
                apiToken = token;

                // Set up REST Client to send requests
                restClient = new RESTfulClient(APIServerAddress, apiToken);

            }
            else
            {
                throw new ArgumentNullException("API Token");
            }
        }

        ~WSC_API()
        {

        }


        /// <summary>
        /// Opens the file in append mode in the working directory on every call, and closes it
        /// before returning.
        /// </summary>
        private void writeDebug(string debugString)
        {
            // Set up file stream
            using (StreamWriter writer = new StreamWriter("APIDebug.txt", true))
            {
                // Write log
                writer.WriteLine(debugString);
            }
        }

        /// <summary>
        /// Logs the user into the server using the email address and password. 
        /// Download the userGUID to form the basis of all future calls to the API.
        /// </summary>
        /// <param name="email"></param>
        /// <param name="password"></param>
        /// <returns>
        /// true - login successful
        /// false - login unsuccessful
        /// </returns>
        public bool login(string email, string password)
        {
            // Reset first so a failed re-login reports false even after an earlier success.
            loginStatus = false;

            // The JSON response from the login request will be deserialised into a .Net ExpandoObject.
            // For this, a converter to the object is needed.
            ExpandoObjectConverter converter = new ExpandoObjectConverter();


            // Build the GET request which consists of the API commands and the parameters required
            // for that command.
            // The login command requires the API token of the app, the email and the password.
            string requestURL = "Users.svc/login?APIToken=" + Uri.EscapeDataString(apiToken) + "&email=" +
                Uri.EscapeDataString(email ?? string.Empty) + "&password=" +
                Uri.EscapeDataString(password ?? string.Empty);

            // Send the request
            string APIresult = restClient.GetRequest(requestURL);

            // A null response or a plain-text error message from RESTfulClient fails to parse and
            // lands in the catch. requestResult then carries that text to the status line.
            try
            {
                // Convert the response (string) into an ExpandoObject
                dynamic result = JsonConvert.DeserializeObject<ExpandoObject>(APIresult, converter);

                // If the login was successful, the JSON response will contain the GUID
                // of the user, if the login was unsuccessful, the response is an error message.
                if (((IDictionary<String, object>)result).ContainsKey("GUID"))
                {
                    // userGUID is sent with every later request, so no other call works until a
                    // login sets it.
                    userGUID = result.GUID;
                    userName = result.name;

                    // Store the response for use as required by the App
                    loginStatus = true;

                    writeDebug("Login Successful, GUID = " + userGUID);
                }
                else
                {
                    // requestResult is set only on failure. A successful login leaves it
                    // unchanged.
                    requestResult = APIresult;
                    writeDebug(APIresult);
                }
            }
            catch
            {
                // Handle invalid JSON response
                requestResult = APIresult;
                writeDebug(APIresult);
            }

            return loginStatus;
        }

        /// <summary>
        /// additionalParams is appended after a "&amp;". For example, "x=1" makes the URL end
        /// "…&amp;selectedUserGUID=&lt;guid&gt;&amp;x=1". The token and user GUID are not escaped.
        /// </summary>
        public object getData(string url, string additionalParams = "")
        {
            if (!string.IsNullOrEmpty(additionalParams))
                   additionalParams = "&" + additionalParams;
                     
            string result = restClient.GetRequest(url + "?APIToken=" + apiToken +
                "&userGUID=" + userGUID + "&selectedUserGUID=" + userGUID + additionalParams);

            ExpandoObjectConverter converter = new ExpandoObjectConverter();
            dynamic resultObj = JsonConvert.DeserializeObject<ExpandoObject>(result, converter);

            return resultObj;
        }

        /// <summary>
        /// No exception handling here. A failed request or unparseable response throws to the
        /// caller.
        /// </summary>
        public WSC_Location getLocations()
        {
            string APIresult = restClient.GetRequest("Locations.svc/UserLocations?APIToken=" + 
                apiToken + "&userGUID=" + userGUID + "&selectedUserGUID=" + userGUID);

            // Serialize response, this time to display in the user interface
            WSC_Location devicesAndLocations = JsonConvert.DeserializeObject<WSC_Location>(APIresult);
        
            return devicesAndLocations;
        }

        /// <summary>
        /// A null locationGUID is sent as an empty value. Null JSON members keep the device's
        /// default values.
        /// </summary>
        public ObservableCollection<WSC_Device> getDevices(string locationGUID)
        {
            string APIresult = restClient.GetRequest("Locations.svc/Devices?APIToken=" +
                apiToken + "&userGUID=" + userGUID + "&selectedUserGUID=" + userGUID +
                "&locationGUID=" + Uri.EscapeDataString(locationGUID ?? string.Empty));

            // Serialize response, this time to display in the user interface
            ObservableCollection<WSC_Device> devices = JsonConvert.DeserializeObject<ObservableCollection<WSC_Device>>(
                APIresult, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        
            return devices;
        }

        public List<WSC_Session> getDeviceSessions(string sensorGUID)
        {
            List<WSC_Session> sessions = new List<WSC_Session>();
            // Any failure shows a message box and returns the initial empty list rather than
            // throwing.
            try
            {
                string APIresult = restClient.GetRequest("Devices.svc/Sessions?APIToken=" +
                    apiToken + "&userGUID=" + userGUID + "&sensorGUID=" + Uri.EscapeDataString(sensorGUID ?? string.Empty) + 
                    "&localTime=true&descendingDateOrder=true");

                // Serialize response, this time to display in the user interface
                sessions = JsonConvert.DeserializeObject<List<WSC_Session>>(
                    APIresult, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            }
            catch
            {
                MessageBox.Show("Error fetching session list for device");
            }
            return sessions;
        }

        public List<WSC_DeviceReadings> getDeviceReadings(string sessionGUID)
        {
            List<WSC_DeviceReadings> readings = new List<WSC_DeviceReadings>();
            try
            {
                // descendingDateOrder=false requests readings oldest first.
                string APIresult = restClient.GetRequest("Sessions.svc/Readings?APIToken=" +
                    apiToken + "&userGUID=" + userGUID + "&sessionGUID=" + Uri.EscapeDataString(sessionGUID ?? string.Empty) + 
                    "&startRow=0&rows=0&localTime=true&descendingDateOrder=false");

                // Serialize response, this time to display in the user interface
                readings = JsonConvert.DeserializeObject<List<WSC_DeviceReadings>>(
                    APIresult, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            }
            catch
            {
                MessageBox.Show("Error fetching readings for device");
            }
            return readings;
        }

        /// <summary>
        /// includeUnappliedSettings=true asks for settings saved but not yet applied, so edits made
        /// before ApplySettings are shown.
        /// </summary>
        public List<WSC_AlarmSettings> getAlarmSettings(string sensorGUID)
        {
            List<WSC_AlarmSettings> alarmSettings = new List<WSC_AlarmSettings>();
            try
            {
                // Populate fills members missing from the response with their default values.
                string APIresult = restClient.GetRequest("Devices.svc/AlarmSettings?APIToken=" +
                    apiToken + "&userGUID=" + userGUID + "&sensorGUID=" + Uri.EscapeDataString(sensorGUID ?? string.Empty) + "&includeUnappliedSettings=true");

                // Serialize response, this time to display in the user interface
                alarmSettings = JsonConvert.DeserializeObject<List<WSC_AlarmSettings>>(
                    APIresult, new JsonSerializerSettings { 
                        NullValueHandling = NullValueHandling.Ignore,
                        DefaultValueHandling = DefaultValueHandling.Populate});
            }
            catch
            {
                MessageBox.Show("Error fetching alarm settings for device");
            }
            return alarmSettings;
        }
        
        /// <summary>
        /// Posts a JSON object with token, user GUID, sensorGUID and at most one extra property.
        /// The response must be a JSON boolean. Anything else, including an error message or null,
        /// throws instead of returning false.
        /// </summary>
        public bool updateDeviceSettings(string sensorGUID, string resourceURL, JProperty settings)
        {
            JObject attrs = new JObject();
            attrs.Add("APIToken", apiToken);
            attrs.Add("userGUID", userGUID);
            attrs.Add("sensorGUID", sensorGUID);
            // ApplySettings and ResetAlarm pass null and send only the identifying fields.
            if(settings != null) attrs.Add(settings);

            // Send request
            string result = restClient.Request("POST", resourceURL, attrs.ToString());
            return JsonConvert.DeserializeObject<Boolean>(result);
        }

        public bool applyDeviceSettings(string sensorGUID)
        {
            // Apply pushes the values stored by the update calls, so it must come after them.
            return updateDeviceSettings(sensorGUID, "Devices.svc/ApplySettings", null);
        }

        public bool updateAlarmSettings(string sensorGUID, List<WSC_AlarmSettings> settings)
        {
            // Serializes the whole list as one JSON array under "alarmSettings", in the same order
            // it was read.
            JToken param = JToken.FromObject(settings);
            return updateDeviceSettings(sensorGUID, "Devices.svc/UpdateAlarmSettings",
                new JProperty("alarmSettings", param));
        }

        public bool updateDeviceName(string sensorGUID, string deviceName)
        {
            return updateDeviceSettings(sensorGUID, "Devices.svc/UpdateDeviceName",
                new JProperty("deviceName", deviceName));
        }

        public bool updateDeviceSampleRate(string sensorGUID, int sampleRate)
        {
            return updateDeviceSettings(sensorGUID, "Devices.svc/UpdateSampleRate",
                new JProperty("sampleRate", sampleRate));
        }

        public bool updateDeviceTransmissionPeriod(string sensorGUID, int transmissionPeriod)
        {
            return updateDeviceSettings(sensorGUID, "Devices.svc/UpdateTransmissionPeriod",
                new JProperty("transmissionPeriod", transmissionPeriod));
        }

        public bool resetAlarm(string sensorGUID)
        {
            return updateDeviceSettings(sensorGUID, "Devices.svc/ResetAlarm", null);
        }

        public List<WSC_DeviceRates> getDeviceRates(string type)
        {
            List<WSC_DeviceRates> rates = new List<WSC_DeviceRates>();
            try
            {
                // type is used as the path segment. It is called with "SampleRates",
                // "TransmissionPeriods" and "AlarmDelays", and sends only the token.
                string APIresult = restClient.GetRequest("Lookups.svc/" + type +
                    "?APIToken=" + apiToken);

                // Serialize response, this time to display in the user interface
                rates = JsonConvert.DeserializeObject<List<WSC_DeviceRates>>(
                    APIresult, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            }
            catch
            {
                MessageBox.Show("Error fetching possible device rates");
            }

            return rates;
        }
        

        /// <summary>
        /// Returns the server response as a string.
        /// </summary>
        /// <returns>
        /// Returns server response from the LAST request sent to the server
        /// </returns>
        public string getResultString()
        {
            // Within this class, only a failed login sets this value.
            return requestResult;
        }
    }
}
