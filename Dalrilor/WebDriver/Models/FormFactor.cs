namespace Dalrilor.WebDriver.Models
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Represents device form factors.
    /// </summary>
    public enum FormFactor
    {
        /// <summary>
        /// A mobile phone
        /// </summary>
        Phone = 0,
        /// <summary>
        /// A tablet
        /// </summary>
        Tablet = 1
    }
}
