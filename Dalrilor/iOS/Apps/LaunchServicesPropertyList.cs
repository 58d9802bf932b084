using System.IO;
using Claunia.PropertyList;

namespace Dalrilor.iOS.Apps
{
    /// <summary>
    /// Represents the properties in the LaunchServices section of an Info.plist file inside an iOS
    /// application bundle.
    /// </summary>
    public class LaunchServicesPropertyList : PropertyList
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LaunchServicesPropertyList"/> class.
        /// </summary>
        /// <param name="stream">
        /// The stream containing the serialized property list.
        /// </param>
        public LaunchServicesPropertyList(Stream stream) : base(stream)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LaunchServicesPropertyList"/> class.
        /// </summary>
        /// <param name="dict">
        /// The <see cref="NSDictionary"/> containing the deserialized property list.
        /// </param>
        /// <param name="readOnly">
        /// A value indicating whether the property list should be opened in read-only mode.
        /// </param>
        public LaunchServicesPropertyList(NSDictionary dict, bool readOnly) : base(dict, readOnly)
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether the application requires iPhone OS.
        /// </summary>
        public bool RequiresIphoneOS
        {
            // Plain boolean accessor, so a missing key reads as the default value.
            get { return GetBoolean("LSRequiresIPhoneOS"); }
            set { SetBoolean("LSRequiresIPhoneOS", value); }
        }

        /// <summary>
        /// Gets or sets a string that specifies the minimum system version that the application expects.
        /// </summary>
        public string MinimumOSVersion
        {
            // Returned as a raw string; SupportedConfigurations parses it with new Version, which
            // fails on null.
            get { return GetString("MinimumOSVersion"); }
            set { SetString("MinimumOSVersion", value); }
        }
    }
}
