/*
 * A window that, when opened, shows a fixed HTML snippet followed by "More Text" in its embedded
 * browser control.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WiFiSensorCloudAPITest {
	/// <summary>
	/// Interaction logic for DeviceSettings.xaml
	/// </summary>
	public partial class DeviceSettings : Window {

  	       	String myhtml = "<b>My HTML Content</b><br>Using basic HTML tags";
		
		public DeviceSettings() {
			InitializeComponent();
       		webBrowser.NavigateToString(myhtml + "More Text");
		}
}
}
