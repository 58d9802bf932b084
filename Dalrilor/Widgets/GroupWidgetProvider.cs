using Dalrilor.Runtime;
using System;

namespace Dalrilor.Widgets
{
    /// <summary>
    /// Loads mobile UI automation classes for groups.
    /// </summary>
    public class GroupWidgetProvider : IWidgetProvider
    {
        /// <summary>
        /// Loads all group widgets and search properties.
        /// </summary>
        /// <param name="factory">
        /// The <see cref="WidgetClassFactory"/> to register the widgets and search properties with.
        /// </param>
        public void Load(WidgetClassFactory factory)
        {
            // A null factory is rejected up front so the caller sees which argument was missing.
            if (factory == null)
            {
                throw new ArgumentNullException(nameof(factory));
            }

            // Group definitions come from a single widget class file paired with its own search
            // properties file.
            factory.Load(EmbeddedResources.GroupWidgetClass, EmbeddedResources.GroupSearchProperties);
        }
    }
}
