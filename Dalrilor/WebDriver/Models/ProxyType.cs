namespace Dalrilor.WebDriver.Models
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Represents a type of proxy.
    /// </summary>
    public enum ProxyType
    {
        /// <summary>
        /// Direct proxy.
        /// </summary>
        Direct,

        /// <summary>
        /// Manually specified proxy.
        /// </summary>
        Manual,

        /// <summary>
        /// PAC proxy.
        /// </summary>
        Pac,

        /// <summary>
        /// Auto-detect proxy.
        /// </summary>
        AutoDetect,

        /// <summary>
        /// Use the system configured proxy.
        /// </summary>
        System,
    }
}
