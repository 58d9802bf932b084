using System.Collections.Generic;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// An action that was just recorded.
    /// </summary>
    public class RecorderAction
    {
        /// <summary>
        /// Gets or sets the action that was just performed.
        /// </summary>
        public string Action { get; set; }

        /// <summary>
        /// Gets or sets the widget the action was performed on.
        /// </summary>
        public IWidget Widget { get; set; }

        /// <summary>
        /// Gets or sets the data that was used to perform the action. This data can be used to play back the action later.
        /// </summary>
        public Dictionary<string, object> ActionData { get; set; }
    }
}
