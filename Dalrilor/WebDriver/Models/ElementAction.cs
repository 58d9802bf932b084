namespace Dalrilor.WebDriver.Models
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Generic;

    /// <summary>
    /// Represents an action that was or can be performed in the app under test
    /// </summary>
    /// <remarks>
    /// https://code.google.com/p/selenium/wiki/AndroidDriver#Recording_visual_actions
    /// </remarks>
    public class ElementAction : IAction
    {
        /// <summary>
        /// Elements starts empty, so an action built in code or read from JSON without "elements"
        /// has no null list. An explicit JSON null still sets it to null.
        /// </summary>
        public ElementAction()
        {
            // A Collection is used here, but the property type lets callers assign any sequence,
            // including read-only ones.
            this.Elements = new Collection<SourceElement>();
        }

        /// <summary>
        /// Gets the name of action, such as<br/>
        /// - InputText<br/>
        /// - ClickAction
        /// </summary>
        [JsonProperty("activityName")]
        public string ActivityName { get; set; }

        /// <summary>
        /// Gets or sets the action name.
        /// </summary>
        [JsonProperty("actionName")]
        public ActionName ActionName { get; set; }

        /// <summary>
        /// Gets the Guid of the element that was identified by the action, if any
        /// Used e.g. for InputText to send text to the element
        /// </summary>
        [JsonProperty("elementId")]
        public string ElementId { get; set; }

        /// <summary>
        /// Gets the collection containing the elements and locator
        /// strategies identifying an element in the app.
        /// </summary>
        [JsonProperty("elements")]
        public IEnumerable<SourceElement> Elements { get; set; }
    }
}
