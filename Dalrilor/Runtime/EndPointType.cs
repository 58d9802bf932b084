namespace Dalrilor.Runtime
{
    /// <summary>
    /// Physical based driver type.
    /// </summary>
    public enum EndPointType
    {
        /// <summary>
        /// The explicit numbers keep stored or serialized values stable if members are reordered;
        /// new members should take new numbers.
        /// </summary>
        Native = 0,

        SeleniumHybrid = 1,

        ChromiumDebugger = 2,

        ChromiumDriver = 3,

        Recording = 4,

        DeviceAgent = 5,

        /// <summary>
        /// The test server inside the app under test; the name the native drivers read for <see cref="Native"/>.
        /// </summary>
        DeviceConnect = Native,

        /// <summary>
        /// The Selenium server for hybrid apps; the name the native drivers read for <see cref="SeleniumHybrid"/>.
        /// </summary>
        Selenium = SeleniumHybrid,
    }
}
