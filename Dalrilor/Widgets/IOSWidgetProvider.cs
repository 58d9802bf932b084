using Dalrilor.Runtime;
using System;

namespace Dalrilor.Widgets
{
    /// <summary>
    /// Loads mobile UI automation classes for iOS Apps.
    /// </summary>
    public class iOSWidgetProvider : IWidgetProvider
    {
        /// <summary>
        /// Loads all iOS widgets and search properties.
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

            // Widget classes and their search properties are passed together in one call.
            factory.Load(EmbeddedResources.iOSWidgetClasses, EmbeddedResources.iOSSearchProperties);
        }
    }
}
