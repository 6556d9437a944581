using System.Windows;

namespace WiFiSensorCloudAPITest
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
