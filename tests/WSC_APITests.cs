/*
 * xUnit builds a new instance of this class for each test, so every test starts its own server
 * with the data freshly loaded from wsc-data.json, and changes made in one test cannot reach
 * another. Every test logs in first. LabSensor picks the device under test as the first device of
 * the first sub-location, and later reads go through the same API to see what the server now
 * holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using WSCStandIn;
using Xunit;

namespace WiFiSensorCloudAPITest.Tests
{
    /// <summary>
    /// Each job of the program through WSC_API, against the stand-in server on a free localhost port.
    /// </summary>
    public class WSC_APITests : IDisposable
    {
        // The key, e-mail address and password that the stand-in's data holds (see README.md).
        const string APIKey = "FTTA-DEMO-API-KEY";
        const string Email = "demo@example.com";
        const string Password = "demo1234";

        readonly string address;
        readonly StandInServer server;
        readonly WSC_API api;

        public WSC_APITests()
        {
            // Binding to port 0 lets the OS choose an unused port, which is read and then released
            // so that the HttpListener can take it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            address = "http://localhost:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            server = new StandInServer(address, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wsc-data.json"));
            server.Start();
            api = new WSC_API(address, APIKey);
        }

        public void Dispose()
        {
            // Closing the listener makes the blocked GetContext on the server's background thread
            // throw, which ends that thread's loop.
            server.Stop();
        }

        WSC_Device LabSensor()
        {
            return api.getDevices(api.getLocations().subLocations[0].GUID)[0];
        }

        [Fact]
        public void LogInShowsTheUserAndAccount()
        {
            Assert.True(api.login(Email, Password));
            Assert.Equal("Demo User", api.userName);
            dynamic accountSummary = api.getData("Users.svc/AccountSummary", "");
            Assert.Equal("FilesThruTheAir Demo Account", (string)accountSummary.name);

            WSC_API refused = new WSC_API(address, APIKey);
            Assert.False(refused.login(Email, "wrong"));
            Assert.Equal("Wrong e-mail address or password", refused.getResultString());
        }

        [Fact]
        public void LocationTreeShowsSubLocationsAndDevices()
        {
            api.login(Email, Password);
            WSC_Location root = api.getLocations();
            // Before devices are set, Children holds only the sub-locations, which is why every
            // child casts to WSC_Location here.
            Assert.Equal(new[] { "Laboratory", "Cold Store" }, root.Children.Cast<WSC_Location>().Select(l => l.name));

            WSC_Location lab = root.subLocations[0];
            lab.devices = api.getDevices(lab.GUID);
            WSC_Device sensor = Assert.Single(lab.Children.Cast<WSC_Device>());
            Assert.Equal(("Lab Sensor", "48.0", "°C"), (sensor.name, sensor.currentReadings.channels[1], sensor.channels[0].unit.symbol));

            // Once the root's devices are set, they follow the sub-locations in Children.
            root.devices = api.getDevices(root.GUID);
            Assert.Equal(new[] { "Laboratory", "Cold Store", "Office Sensor" },
                root.Children.Select(c => c is WSC_Device ? ((WSC_Device)c).name : ((WSC_Location)c).name));
        }

        [Fact]
        public void GeneralSettingsChangeTheDevice()
        {
            api.login(Email, Password);
            string mac = LabSensor().MACAddress;
            Assert.True(api.updateDeviceName(mac, "Kühlraum"));
            Assert.True(api.updateDeviceSampleRate(mac, 600));
            Assert.True(api.updateDeviceTransmissionPeriod(mac, 3600));
            Assert.True(api.applyDeviceSettings(mac));

            // Fetched again, so the values come from the server rather than from the earlier
            // object.
            WSC_Device changed = LabSensor();
            Assert.Equal(("Kühlraum", 600, 3600), (changed.name, changed.sampleRate, changed.transmissionPeriod));
            Assert.False(api.updateDeviceName("00:00:00:00:00:00", "Nobody"));
        }

        [Fact]
        public void AlarmSettingsChangeTheChannelLevels()
        {
            api.login(Email, Password);
            string guid = LabSensor().GUID;
            List<WSC_AlarmSettings> alarmSettingsList = new List<WSC_AlarmSettings>
            {
                new WSC_AlarmSettings { highAlarmOn = true, lowAlarmLevel = 5f, highAlarmLevel = 30.5f },
                new WSC_AlarmSettings { lowAlarmLevel = 10f, highAlarmLevel = 90f }
            };
            Assert.True(api.updateAlarmSettings(guid, alarmSettingsList) && api.applyDeviceSettings(guid));

            // Only the levels are compared because the device listing strips the other alarm
            // fields from each channel.
            Assert.Equal(new[] { 5f, 30.5f, 10f, 90f },
                LabSensor().channels.SelectMany(c => new[] { c.lowAlarmLevel, c.highAlarmLevel }));
        }

        [Fact]
        public void AlarmResetTakesTheDeviceOutOfAlarm()
        {
            api.login(Email, Password);
            WSC_Device sensor = LabSensor();
            // The data file starts this sensor in alarm, so the reset shows up as a change.
            Assert.True(sensor.inAlarm);
            Assert.True(api.resetAlarm(sensor.GUID));
            Assert.False(LabSensor().inAlarm);
        }
    }
}
