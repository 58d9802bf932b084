using Newtonsoft.Json;

namespace Dalrilor.WebDriver.Models
{
    /// <summary>
    /// Represents an action that was or can be performed in the app under test
    /// </summary>
    /// <remarks>
    /// https://code.google.com/p/selenium/wiki/AndroidDriver#Recording_visual_actions
    /// </remarks>
    public class EnterTextAction : IAction
    {
        /// <summary>
        /// Fixed to the shared EnterText instance. It has no setter, so incoming JSON cannot change
        /// it.
        /// </summary>
        [JsonProperty("actionName")]
        public ActionName ActionName => ActionName.EnterText;
        
        [JsonProperty("element")]
        public SourceElement Element { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }
    }
}
