namespace Dalrilor.WebDriver.Models
{
    using Newtonsoft.Json;

    /// <summary>
    /// Represents an action to perform with a delay.
    /// </summary>
    public interface IAction
    {
        /// <summary>
        /// Gets the type of action to perform.
        /// </summary>
        [JsonProperty("actionName")]
        ActionName ActionName { get; }
    }
}
