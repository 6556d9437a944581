/*
 * Lists a device's sessions in one grid and, when a session row is picked, loads that session's
 * readings into a second grid. The constructor fills the session grid from the API, and the
 * selection handler builds a WSC_SessionData whose constructor fetches the readings. Both fetches
 * run on the UI thread and block it, so DoEvents is used to paint a loading label before and after
 * the load.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ExpandoExtensions;

namespace WiFiSensorCloudAPITest {
	/// <summary>
	/// Interaction logic for DeviceDataWindow.xaml
	/// </summary>
	public partial class DeviceDataWindow : Window {
		WSC_API apiClient;
		private WSC_Device selectedDevice;


		public DeviceDataWindow(WSC_API api, WSC_Device device) {
			InitializeComponent();
			apiClient=api;
			selectedDevice=device;
			// The fetch runs before the window is shown, so a slow call delays the window's first
			// appearance.
			sessionsGrid.ItemsSource=apiClient.getDeviceSessions(selectedDevice.GUID);
		}


		private void  sessionsGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e) {
			// Only the first newly selected cell is used, and rows that are not WSC_Session
			// objects, such as a placeholder row, are ignored.
			if (e.AddedCells.Count > 0 && e.AddedCells[0].Item is WSC_Session) {
				WSC_Session selectedSession = (WSC_Session)e.AddedCells[0].Item;
				Label_Loading.Visibility=System.Windows.Visibility.Visible;
				// Without this pump the label change would not be painted before the blocking
				// fetch starts.
				DoEvents();
				WSC_SessionData thisSession = new WSC_SessionData(this.apiClient, this.selectedDevice, selectedSession);
				readingsGrid.DataContext=thisSession;
				Label_Loading.Visibility=System.Windows.Visibility.Hidden;
				DoEvents();
			}
		}

		/// <summary>
		/// Invoke is synchronous and runs the empty delegate at Background priority, so it returns
		/// only after queued work of higher priority, such as rendering, has run.
		/// </summary>
		public static void DoEvents() {
		    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,new Action(delegate { }));
		}

  }

  class WSC_SessionData {
     WSC_API apiClient;
     public WSC_Device deviceInfo {get; set;}
     public WSC_Session sessionInfo {get; set;}
     public List<WSC_DeviceReadings> readings {get; set;}

     public WSC_SessionData(WSC_API api, WSC_Device device, WSC_Session session) {
     apiClient = api;
     deviceInfo = device;
     sessionInfo = session;
     // Readings are loaded eagerly here, so building the object is the network call.
     readings = apiClient.getDeviceReadings(sessionInfo.GUID);
     }
  }  
}
