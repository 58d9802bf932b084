namespace Dalrilor.Runtime
{
    /// <summary>
    /// Provides a list of S_LOCATION services.
    /// </summary>
    public enum LocationService
    {
        /// <summary>
        /// The location service is defined by the Global Positioning System.
        /// </summary>
        GPS = 0,

        /// <summary>
        /// The location service is defined by the mobile network.
        /// </summary>
        MobileNetwork = 1,

        /// <summary>
        /// The location service is defined by the wifi network.
        /// </summary>
        WiFi = 2,
    }
}
