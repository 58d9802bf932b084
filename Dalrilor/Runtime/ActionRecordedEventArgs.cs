using Dalrilor.Runtime.Spy;
using System;
using System.Collections.Generic;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Provides data for the <see cref="SpyContexts.ActionRecorded"/> event.
    /// </summary>
    public class ActionRecordedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ActionRecordedEventArgs"/> class.
        /// </summary>
        /// <param name="actionName">
        /// The name of the action that was recorded.
        /// </param>
        /// <param name="area">
        /// The <see cref="SpyArea"/> on which the action was performed.
        /// </param>
        public ActionRecordedEventArgs(string actionName, SpyArea area)
        {
            // A null name or area is rejected, so ActionName and Area are never null after
            // construction. An empty name is still accepted.
            if (actionName == null)
            {
                throw new ArgumentException("actionName");
            }

            if (area == null)
            {
                throw new ArgumentNullException("widget");
            }

            this.ActionName = actionName;
            this.Area = area;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionRecordedEventArgs"/> class.
        /// </summary>
        /// <param name="actionName">
        /// The name of the action that was recorded.
        /// </param>
        /// <param name="area">
        /// The <see cref="SpyArea"/> on which the action was performed.
        /// </param>
        /// <param name="actionData">
        /// The action data associated with the action.
        /// </param>
        public ActionRecordedEventArgs(string actionName, SpyArea area, Dictionary<string, object> actionData)
            : this(actionName, area)
        {
            // This replaces the empty dictionary the property starts with, so a null actionData
            // leaves ActionData null. The caller's dictionary is kept by reference, so later
            // changes to it show through here.
            this.ActionData = actionData;
        }

        /// <summary>
        /// Gets the name of this action.
        /// </summary>
        public string ActionName { protected set; get; }

        /// <summary>
        /// Gets the <see cref="SpyArea"/> on which the action was performed.
        /// </summary>
        public SpyArea Area { protected set; get; }

        /// <summary>
        /// Gets a dictionary of additional, action-specific data.
        /// </summary>
        public Dictionary<string, object> ActionData { get; } = new Dictionary<string, object>();
    }
}
