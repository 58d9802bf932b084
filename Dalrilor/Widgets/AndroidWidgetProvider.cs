using Dalrilor.Runtime;
using System;

namespace Dalrilor.Widgets
{
    /// <summary>
    /// Loads mobile UI automation classes for Android devices.
    /// </summary>
    public class AndroidWidgetProvider : IWidgetProvider
    {
        /// <summary>
        /// Loads all Android widgets and search properties.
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

            factory.Load(EmbeddedResources.AndroidWidgetClasses, EmbeddedResources.AndroidSearchProperties);

            // Policy widget classes load in a second call with no search properties, after the
            // main Android set is registered.
            factory.Load(EmbeddedResources.AndroidPolicyWidgetClasses);
        }
    }
}
