namespace WiFiSensorCloudAPITest
{
    /// <summary>
    /// The WSC_Types interface is shared by locations and devices so that the tree view
    /// can show both together as the children of a location.
    /// </summary>
    public interface WSC_Types
    {
    }
}
