namespace Dalrilor.Widgets
{
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// Contains embedded UI automation resources.
    /// </summary>
    public static class EmbeddedResources
    {
        /// <summary>
        /// Gets a stream containing the XML file containing Android policies Widget Class definitions.
        /// </summary>
        public static Stream AndroidPolicyWidgetClasses
        {
            // Unlike the other platforms, this file has no matching search properties resource and
            // is loaded on its own.
            get
            {
                // Each read of a property opens a new stream from the assembly; nothing is cached,
                // so the caller of the getter owns the stream it gets.
                return GetResource("Dalrilor.Widgets.Resources.AndroidPolicyWidgetClasses.xml");
            }
        }

        /// <summary>
        /// Gets a stream containing the XML file with the Android UIAutomator search properties definitions.
        /// </summary>
        public static Stream AndroidSearchProperties
        {
            get
            {
                return GetResource("Dalrilor.Widgets.Resources.AndroidSearchProperties.xml");
            }
        }

        /// <summary>
        /// Gets a stream containing the XML file containing Android UIAutomator Widget Class definitions.
        /// </summary>
        public static Stream AndroidWidgetClasses
        {
            get
            {
                return GetResource("Dalrilor.Widgets.Resources.AndroidWidgetClasses.xml");
            }
        }

        /// <summary>
        /// Gets a stream containing the XML file with the Group search properties definitions.
        /// </summary>
        public static Stream GroupSearchProperties
        {
            get
            {
                return GetResource("Dalrilor.Widgets.Resources.GroupSearchProperties.xml");
            }
        }

        /// <summary>
        /// Gets a stream containing the XML file containing Group Widget Class definitions.
        /// </summary>
        public static Stream GroupWidgetClass
        {
            get
            {
                return GetResource("Dalrilor.Widgets.Resources.GroupWidgetClass.xml");
            }
        }

        /// <summary>
        /// Gets a stream containing the XML file with the HTML search properties definitions.
        /// </summary>
        public static Stream HtmlSearchProperties
        {
            get
            {
                return GetResource("Dalrilor.Widgets.Resources.HtmlSearchProperties.xml");
            }
        }

        /// <summary>
        /// Gets a stream containing the XML file containing HTML Widget Class definitions.
        /// </summary>
        public static Stream HtmlWidgetClasses
        {
            get
            {
                return GetResource("Dalrilor.Widgets.Resources.HtmlWidgetClasses.xml");
            }
        }

        /// <summary>
        /// Gets a stream containing the XML file with the iOS search properties definitions.
        /// </summary>
        public static Stream iOSSearchProperties
        {
            get
            {
                return GetResource("Dalrilor.Widgets.Resources.iOSSearchProperties.xml");
            }
        }

        /// <summary>
        /// Gets a stream containing the XML file containing iOS Widget Class definitions.
        /// </summary>
        public static Stream iOSWidgetClasses
        {
            get
            {
                return GetResource("Dalrilor.Widgets.Resources.iOSWidgetClasses.xml");
            }
        }

        /// <summary>
        /// Names are the project's root namespace plus the folder path and file name, so moving or
        /// renaming an XML file under Resources changes the name and must be matched here.
        /// </summary>
        private static Stream GetResource(string name)
        {
            // GetManifestResourceStream returns null when no resource has this exact,
            // case-sensitive name, so a mismatch surfaces only when the factory receives null.
            return typeof(EmbeddedResources).GetTypeInfo().Assembly.GetManifestResourceStream(name);
        }
    }
}
