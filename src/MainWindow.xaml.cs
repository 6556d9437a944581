/*
 * A WPF window that signs in to a sensor cloud through WSC_API, lists the user's locations and
 * devices in a tree, shows the chosen device's state and alarm settings, and sends setting changes
 * back to the server. Login_Click creates apiClient and loads the tree, the dropdown lists and the
 * refresh timer, and the other handlers use that client. The tree's selection sets
 * selectedLocation and selectedDevice. showSelectedDeviceInfo and the 10-second timer read those
 * fields, and the apply buttons write changes back through the client. A float/string converter
 * lets the XAML edit alarm thresholds as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Annotations;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using System.Text.RegularExpressions;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Configuration;
using Newtonsoft.Json.Linq;

namespace WiFiSensorCloudAPITest
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    /// 
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set before InitializeComponent, so bindings created while the XAML loads already see the
        /// title.
        /// </summary>
        public string ApplicationTitle { get; set; }
        /// <summary>
        /// Stays null until the first Login_Click; handlers that use it rely on a login having
        /// happened first.
        /// </summary>
        WSC_API apiClient;
        /// <summary>
        /// Root of the location hierarchy returned by getLocations; its Children are what the tree
        /// displays.
        /// </summary>
        WSC_Location userLocations;
        /// <summary>
        /// Starts as the root after login and follows tree selection; timerTick re-fetches devices
        /// only for this location.
        /// </summary>
        WSC_Location selectedLocation;
        WSC_Device selectedDevice;
        /// <summary>
        /// Index 0 holds channel 1 and index 1 holds channel 2; the channel tabs bind to these
        /// objects, so edits land here and the whole list is sent by
        /// Button_ApplyAlarmSettings_Click.
        /// </summary>
        List<WSC_AlarmSettings> alarmSettingsList;
        DispatcherTimer refreshTimer;

        public MainWindow()
        {
            System.Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            ApplicationTitle = "FilesThruTheAir API Demo " + version.ToString();
            this.DataContext = this;

            InitializeComponent();

            // Created here but started only by showLocationTree, so no tick can run before
            // apiClient and selectedLocation exist.
            refreshTimer = new DispatcherTimer();
            refreshTimer.Tick += new EventHandler(timerTick);
            refreshTimer.Interval = new TimeSpan(0, 0, 10); // 10 seconds interval
        }

        private void Login_Click(object sender, RoutedEventArgs e)
        {
            // Login runs on the UI thread, so DoEvents lets this status text paint before the
            // blocking login call.
            TextBlock_Status.Text = "Log-in process started";
            TextBlock_Status.Visibility = Visibility.Visible;
            DoEvents();
            apiClient = new WSC_API(ConfigurationManager.AppSettings["apiServerAddress"], TextBox_APIKey.Text);
            bool loginSucceeded = apiClient.login(username.Text, password.Password);
            if (loginSucceeded)
            {
                // Get and display the users name from the server
                dynamic accountSummary = apiClient.getData("Users.svc/AccountSummary", "");

                mainText.Clear();
                TextBlock_Status.Foreground = Brushes.Green;
                TextBlock_Status.Text = "Logged In as " + apiClient.userName + " to " + accountSummary.name; 

                showLocationTree();

                List<WSC_DeviceRates> sampleRates = apiClient.getDeviceRates("SampleRates");
                Combo_SampleRate.ItemsSource = sampleRates;

                List<WSC_DeviceRates> txPeriods = apiClient.getDeviceRates("TransmissionPeriods");
                Combo_TxPeriod.ItemsSource = txPeriods;

                List<WSC_DeviceRates> alarmDelays = apiClient.getDeviceRates("AlarmDelays");
                // The same delay list backs both channel dropdowns.
                Combo_Ch1AlarmDelay.ItemsSource = alarmDelays;
                Combo_Ch2AlarmDelay.ItemsSource = alarmDelays;

                // Disabled only on success, so a failed attempt can be retried with a new client.
                Login.IsEnabled = false;
            }
            else
            {
                TextBlock_Status.Text = "Log-in failed: " + apiClient.getResultString();
                TextBlock_Status.Foreground = Brushes.Red;
            }
        }

        private void showLocationTree()
        {
            // Add the returned of locations to the tree
            userLocations = apiClient.getLocations();
            // The root counts as the selected location until the user picks another, giving
            // timerTick something to refresh.
            selectedLocation = userLocations;
            if (userLocations.subLocations != null)
            {
                // With no sublocations, the root's own devices are loaded at once; otherwise
                // devices load on double-click or timer ticks.
                if (userLocations.subLocations.Count == 0)
                {
                    userLocations.devices = apiClient.getDevices(userLocations.GUID);
                }
                locationTree.ItemsSource = userLocations.Children;
                // The timer starts only when subLocations is non-null; the else path never starts
                // it.
                refreshTimer.Start(); // Start the refresh timer
            }
            else
            {
                mainText.AppendText("No locations or devices to display \r\n");
            }
        }

        private void locationTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<Object> e)
        {
            if (e.NewValue is String)
            {
                mainText.AppendText((string)e.NewValue);
            }
            else if (e.NewValue is WSC_Location)
            {
                selectedLocation = (WSC_Location)e.NewValue;
            }
            else if (e.NewValue is WSC_Device)
            {
                selectedDevice = (WSC_Device)e.NewValue;
                showSelectedDeviceInfo();
                // Switching to the summary tab matters because timerTick redraws device info only
                // while this tab is selected.
                Tab_DeviceSummary.IsSelected = true;
            }
        }

        private void showSelectedDeviceInfo()
        {
            DeviceBox.DataContext = selectedDevice;

            // General Settings
            Tab_GeneralSettings.DataContext = selectedDevice;

            // Battery Bar
            if (selectedDevice.batteryLevel > 0)
            {
                if (selectedDevice.batteryLevel > 10)
                {
                    selectedDevice.batteryLevel = 10;
                }
                Bar_Battery.Fill = Brushes.Green;
                Bar_Battery.Width = selectedDevice.batteryLevel * 20;
            }
            else
            {
                Bar_Battery.Fill = Brushes.Red;
                Bar_Battery.Width = 40;
            }

            // RSSI Bar
            if (selectedDevice.RSSI > 0)
            {
                Bar_Signal.Fill = Brushes.Green;
                Bar_Signal.Width = selectedDevice.RSSI * 40;
            }
            else
            {
                Bar_Signal.Fill = Brushes.Red;
                Bar_Signal.Width = 40;
            }

            // Device Health Summary
            var myTimeSpan = DateTime.Now - selectedDevice.lastReadingsReceived;
            // The %d/%h/%m/%s specifiers take one component each, so a 1 day 2 h 3 min 4 s gap
            // prints "(1 days, 2 hours, 3 mins, 4 secs ago)".
            TextBlock_LastReceived.Text = String.Format("{0} ({1:%d} days, {1:%h} hours, {1:%m} mins, {1:%s} secs ago)", selectedDevice.lastReadingsReceived, myTimeSpan);

            // Alarm Settings
            alarmSettingsList = apiClient.getAlarmSettings(selectedDevice.GUID); // Get the settings from the server for the selected device
            Tab_Channel1.DataContext = alarmSettingsList[0]; // Bind channel 1 (the first in the list) to it's settings tab

            // The second channel tab is shown only for devices with more than one channel, and
            // only then is index 1 read.
            if (selectedDevice.channels.Count>1)
            {
                Tab_Channel2.DataContext = alarmSettingsList[1]; // Bind channel 2 (the second in the list) to its settings tab
                Tab_Channel2.Visibility = Visibility.Visible;
            }
            else
            {
                Tab_Channel2.Visibility = Visibility.Hidden;
            }

            // The apply buttons stay disabled until a device has been shown, so their handlers
            // normally have selectedDevice set.
            Button_ApplyGeneralSettings.IsEnabled = true;
            Button_ApplyCh1Settings.IsEnabled = true;
            Button_ApplyCh2Settings.IsEnabled=true;
        }

        /// <summary>
        /// Loads a location's devices on demand; Items.Refresh makes the tree re-read the changed
        /// devices collection.
        /// </summary>
        private void locationTree_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // preventing crash when user envokes double click without being over a tree node
            if (locationTree.SelectedItem is WSC_Location)
            {
                ((WSC_Location)locationTree.SelectedItem).devices = apiClient.getDevices(((WSC_Location)locationTree.SelectedItem).GUID);
                locationTree.Items.Refresh();
                locationTree.UpdateLayout();
            }
        }

        private void ApplyGeneralSettings_Click(object sender, RoutedEventArgs e)
        {
            // Each API call sits left of &&, so every step runs even after an earlier failure.
            // success ends true only if all four calls return true, and nothing is reported on
            // failure.
            Boolean success = false;
            // First apply the Device Name
            if (apiClient.updateDeviceName(selectedDevice.MACAddress, TB_DeviceName.Text))
            {
                success = true;
            }
            else success = false;

            // Then apply the Sample Rate
            if (apiClient.updateDeviceSampleRate(selectedDevice.MACAddress, (int)Combo_SampleRate.SelectedValue) && success)
            {
                success = true;
            }
            else success = false;

            // Then apply the Transmission Period
            if (apiClient.updateDeviceTransmissionPeriod(selectedDevice.MACAddress, (int)Combo_TxPeriod.SelectedValue) && success)
            {
                success = true;
            }
            else success = false;

            // Then now we have to apply those settings to the device
            if (apiClient.applyDeviceSettings(selectedDevice.MACAddress) && success)
            {
                success = true;
            }
            else success = false;

            // Now we check for success
            if (success)
            {
                mainText.AppendText("Settings change successful\r\n");
            }
        }

        private void Button_ViewData_Click(object sender, RoutedEventArgs e)
        {
            if (selectedDevice != null)
                {
                    DeviceDataWindow dataWind = new DeviceDataWindow(apiClient, selectedDevice);
                    dataWind.Owner = this;
                    dataWind.ShowDialog();
                }
            
        }

        private void TBox_AlarmThreshold_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var proposedContents = ((TextBox)sender).Text + e.Text;
            // Accepts an optional minus, up to four digits, then optionally '.' or ',' with up to
            // two digits: "-12.5" passes, "12345" is blocked. The new text is tested as if typed
            // at the end, whatever the caret position.
            var regex = new Regex(@"^-?[0-9]{0,4}([\.,][0-9]{0,2})?$");
            e.Handled = !regex.IsMatch(proposedContents);
        }

        private void TB_DeviceName_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Blocks typed characters once the name already has 20 characters.
            e.Handled = ((TextBox)sender).Text.Length >= 20;
        }


        private void Button_ApplyAlarmSettings_Click(object sender, RoutedEventArgs e)
        {
            // Short-circuit order: settings are applied only after the update succeeds, and a null
            // selectedDevice reports failure without any call.
            if (selectedDevice != null && apiClient.updateAlarmSettings(selectedDevice.GUID, alarmSettingsList) && apiClient.applyDeviceSettings(selectedDevice.GUID))
            {
                mainText.AppendText("Alarm settings change successful\r\n");
            }
            else
            {
                mainText.AppendText("Alarm settings change failed\r\n");
            }
        }

        private void Button_AlarmReset_Click(object sender, RoutedEventArgs e)
        {
            if (selectedDevice != null)
            {
                if (apiClient.resetAlarm(selectedDevice.GUID))
                {
                    mainText.AppendText("Alarm reset successful\r\n");
                }
                else
                {
                    mainText.AppendText("Alarm reset failed\r\n");
                }
            }
        }

        void timerTick(object sender, EventArgs e)
        {
            // Only the selected location's devices are re-fetched; resetting ItemsSource and
            // Refresh make the tree show the new objects.
            selectedLocation.devices = apiClient.getDevices(selectedLocation.GUID);
            locationTree.ItemsSource = userLocations.Children;
            locationTree.Items.Refresh();
            locationTree.UpdateLayout();


            if (Tab_DeviceSummary.IsSelected && selectedDevice != null)
            {
                // Picks the refreshed copy of the selected device by GUID; if it is absent from
                // this location's list, the old object is kept.
                selectedDevice = selectedLocation.devices.FirstOrDefault(d => d.GUID == selectedDevice.GUID) ?? selectedDevice;
                showSelectedDeviceInfo();
            }
        }

        // Handy function that lets us refresh the GUI, need for anything that has a visible effect and independent processing side effects
        public static void DoEvents()
        {
            // Blocks until the dispatcher reaches Background priority, so pending higher-priority
            // work such as rendering runs first. Must be called from the UI thread.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate { }));
        }

    } // MainWindow

    // Helper block used to added conversions in the display 
    // we will use this to convert back and forth between alarm threshold values in individual channels
    [MarkupExtensionReturnType(typeof(IValueConverter))]
    public class FloatToStringConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// One cached instance, lazily created in ProvideValue, serves every XAML use of the
        /// extension.
        /// </summary>
        private static FloatToStringConverter _converter;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
            {
                _converter = new FloatToStringConverter();
            }

            return _converter;
        }

        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            // Formats with the binding culture, so 12.5 shows as "12,5" under a comma-decimal
            // culture.
            return ((float)value).ToString(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            var stringValue = value as string;
            float result;
            // NumberStyles.Float allows a sign, a decimal point and an exponent but no group
            // separators, so under en-US "12,5" fails. UnsetValue then leaves the bound threshold
            // unchanged.
            return Single.TryParse(stringValue, System.Globalization.NumberStyles.Float, culture, out result) ? (object)result : DependencyProperty.UnsetValue; // no value if the format is wrong
        }
    }
}// project namespace
