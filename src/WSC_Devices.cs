using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;


namespace WiFiSensorCloudAPITest
{
    /// <summary>
    /// The WSC_DeviceUnits class stores all the information about the readings produced by
    /// the device
    /// </summary>

    public class WSC_DeviceUnits
    {
        // The unit symbol - either a data type or a physical value such as pressure, temperature, etc
        public string id {get; set;}

        // SI symbol for the reading
        public string symbol { get; set; }

        public string text { get; set; }
    }

    /// <summary>
    /// The WSC_DeviceReadings class stores all the information about the  live readings received from
    /// the server.
    /// </summary>
    public class WSC_DeviceReadings
    {
        public DateTime datetime { get; set; }
        /// <summary>
        /// One string per channel value.
        /// </summary>
        public List<string> channels { get; set; }
        public DateTime received { get; set; }

    }

    /// <summary>
    /// The WSC_DeviceChannel class stores all the information about the data available from the 
    /// device. The datatype for each is also stored as well as the alarm levels for that data
    /// type.
    /// </summary>
    public class WSC_DeviceChannel
    {
        public string label { get; set; }
        public string typeId { get; set; }
        public string type { get; set; }
        public int decimalPlaces { get; set; }
        public WSC_DeviceUnits unit { get; set; }
        public float lowAlarmLevel { get; set; }
        public float highAlarmLevel { get; set; }
    }

    /// <summary>
    /// The WSC_Device class stores all the information about the device.
    /// </summary>
    public class WSC_Device : WSC_Types
    {
        /// <summary>
        /// MainWindow identifies the device by GUID for alarm calls and by MACAddress for name and
        /// rate updates.
        /// </summary>
        public string GUID { get; set; }
        public string MACAddress { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string locationGUID { get; set; }
        public int RSSI { get; set; }
        /// <summary>
        /// MainWindow caps this at 10 in place when the device is shown.
        /// </summary>
        public int batteryLevel { get; set; }
        public bool inAlarm { get; set; }
        public string SSID { get; set; }
        public string firmwareVersion { get; set; }
        public bool archived { get; set; }
        public int sampleRate { get; set; }
        public int transmissionPeriod { get; set; }
        /// <summary>
        /// Subtracted from DateTime.Now for the "ago" display, so a local time is expected.
        /// </summary>
        public DateTime lastReadingsReceived { get; set; }
        public WSC_DeviceReadings currentReadings { get; set; }

        // Channel data is obtained from the server as device settings
        public List<WSC_DeviceChannel> channels { get; set; }

        public bool inFavourites { get; set; }
        public bool connectionLost { get; set; }
        /// <summary>
        /// Plain properties with no change notification.
        /// </summary>
        public bool IsExpanded { get; set; }
        public bool IsSelected { get; set; }
    }
    
    
    /// <summary>
    /// The WSC_Location class stores information about the locations that form the
    /// tree-structure that forms the hierachy of the user interface collapsible tree.
    /// </summary>
    public class WSC_Location : WSC_Types
    {
        /// <summary>
        /// Public fields. Json.NET fills them just as it fills properties.
        /// </summary>
        public string GUID;
        public bool archived;
        public bool access;
        public string timeZone;
        public int timeZoneOffset;

        public string name { get; set; }

        /// <summary>
        /// The sub-locations of this location in the hierarchy.
        /// </summary>
        public ObservableCollection<WSC_Location> subLocations
        {
            get;
            set;
        }

        /// <summary>
        /// The Wi-Fi Sensor devices at this location.
        /// </summary>
        public ObservableCollection<WSC_Device> devices
        {
            get;
            set;
        }

        /// <summary>
        /// The children property has to be declared to adhere to the interface that enables the tree view.
        /// It chooses whether to show the subLocations or devices field.
        /// </summary>
        public IEnumerable<WSC_Types> Children
        {
            // When both lists are non-empty, sub-locations come first. For example, 2
            // sub-locations and 3 devices give 5 children. With only devices, the devices are
            // returned. Otherwise subLocations is returned, which may be null or empty.
            get 
            {
                if (subLocations != null && subLocations.Count > 0 && devices != null && devices.Count > 0)
                    return subLocations.Concat<WSC_Types>(devices);
                else if (devices != null && devices.Count > 0)
                    return devices;
                else
                    return this.subLocations;
            }
        }

        public bool IsExpanded { get; set; }
        public bool IsSelected { get; set; }
    }

    

    /// <summary>
    /// The WSC_Session class stores basic information about the device readings available
    /// on the server.
    /// </summary>
    public class WSC_Session
    {
        /// <summary>
        /// Public fields are filled by Json.NET alongside the properties.
        /// </summary>
        public string GUID;
        public string MACAddress;
        public int noOfReadings { get; set; }
        public string deviceName;
        public string timeZone;
        public int timeZoneOffset;
        public DateTime firstReading { get; set;}
        public DateTime lastReading { get; set; }
        // Channel data is obtained from the server as device settings
        public List<WSC_DeviceChannel> channels;
    }

    /// <summary>
    /// The WSC_AlarmSettings class stores information about the current alarm
    /// levels and whether the alarm is activated.
    /// </summary>
    public class WSC_AlarmSettings
    {
        /// <summary>
        /// Entries are bound per channel tab, and the whole list is posted back by
        /// updateAlarmSettings.
        /// </summary>
        public bool lowAlarmOn { get; set; }
        public bool highAlarmOn { get; set; }
        public float lowAlarmLevel { get; set; }
        public float highAlarmLevel { get; set; }
        public int alarmTriggerDelay { get; set; }
        public bool alarmHold { get; set; }

    }

    /// <summary>
    /// The WSC_DeviceRates class stores the information about the rate at which
    /// devices can be set to sample or transmit measurements to the Wi-Fi Sensor Cloud.
    /// The various device rates are stored on the server.
    /// </summary>
    public class WSC_DeviceRates
    {
        public string label { get; set; }
        public int seconds { get; set; }

    }
}
