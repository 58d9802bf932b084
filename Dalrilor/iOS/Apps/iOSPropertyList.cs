using System.Collections.Generic;
using System.IO;
using Claunia.PropertyList;

namespace Dalrilor.iOS.Apps
{
    /// <summary>
    /// Represents the properties in an Info.plist file in an iOS application bundle.
    /// </summary>
    public class iOSPropertyList : PropertyList
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="iOSPropertyList"/> class.
        /// </summary>
        /// <param name="stream">
        /// The stream containing the serialized property list.
        /// </param>
        public iOSPropertyList(Stream stream) : base(stream)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="iOSPropertyList"/> class.
        /// </summary>
        /// <param name="dict">
        /// The <see cref="NSDictionary"/> containing the deserialized property list.
        /// </param>
        /// <param name="readOnly">
        /// A value indicating whether the property list should be opened in read-only mode.
        /// </param>
        public iOSPropertyList(NSDictionary dict, bool readOnly) : base(dict, readOnly)
        {
        }

        /// <summary>
        /// Gets an which applications open in response to MKDirectionsRequest.open:completionHandler:
        /// method invocations.
        /// </summary>
        public IEnumerable<string> DirectionsApplicationSupportedModes
        {
            // Reads the string array stored under this key, which the Info.plist uses to list the
            // routing modes the application handles.
            get { return GetStringArray("MKDirectionsApplicationSupportedModes"); }
        }

        /// <summary>
        /// Gets or sets a localized message the operating system displays to the user when HealthKit
        /// authorization is requested but the application is not explicitly listed in the
        /// NSHealthShareUsageDescription key, or <c>null</c>if this key is not present.
        /// </summary>
        public string HealthShareUsageDescription
        {
            // The getter goes through GetString, so a missing key comes back as null rather than
            // throwing.
            get { return GetString("NSHealthShareUsageDescription"); }
            set { SetString("NSHealthShareUsageDescription", value); }
        }

        /// <summary>
        /// Gets or sets a localized message the operating system displays to the user when HealthKit
        /// authorization is requested but the application is not explicitly listed in the
        /// NSHealthUpdateUsageDescriptionkey, or <c>null</c> if this key is not present.
        /// </summary>
        public string HealthUpdateUsageDescription
        {
            // Same get and set pattern as the share description, but on its own separate key, so
            // changing one never touches the other.
            get { return GetString("NSHealthUpdateUsageDescription"); }
            set { SetString("NSHealthUpdateUsageDescription", value); }
        }

        /// <summary>
        /// Gets an array of strings, each containing the path to a font resource included in the
        /// application bundle.
        /// </summary>
        public IEnumerable<string> AppFonts
        {
            // Read-only here; this type exposes no setter for the font list.
            get { return GetStringArray("UIAppFonts"); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the application exits on suspend.
        /// </summary>
        public bool ApplicationExitsOnSuspend
        {
            // A missing key is read through GetBoolean, so the result depends on that helper's
            // default, which the documented default elsewhere takes to be false.
            get { return GetBoolean("UIApplicationExitsOnSuspend"); }
            set { SetBoolean("UIApplicationExitsOnSuspend", value); }
        }

        /// <summary>
        /// Gets an array of strings describing the required background capabilities of an application.
        /// </summary>
        public IEnumerable<string> BackgroundModes
        {
            get { return GetStringArray("UIBackgroundModes"); }
        }

        /// <summary>
        /// Gets an array of numbers identifying the device families the application supports.
        /// </summary>
        public IEnumerable<long> DeviceFamily
        {
            // Device family codes are read as 64-bit integers because plist integers are stored
            // that way; no mapping to names is applied here.
            get { return GetLongArray("UIDeviceFamily"); }
        }

        /// <summary>
        /// Gets a Boolean value indicating whether your application’s Documents directory is visible
        /// to the user in iTunes. If the value is YES, the Documents directory is visible;
        /// otherwise, the directory is not visible.
        /// </summary>
        public bool FileSharingEnabled
        {
            // Writable even though the summary only mentions getting; the setter writes the key
            // through SetBoolean.
            get { return GetBoolean("UIFileSharingEnabled"); }
            set { SetBoolean("UIFileSharingEnabled", value); }
        }

        /// <summary>
        /// Gets a value that determines the initial orientation of the user interface when an application starts.
        /// </summary>
        public long InterfaceOrientation
        {
            // Read through GetInt16 but written through SetLong, so a stored value outside the
            // 16-bit range may not read back as it was written.
            get { return GetInt16("UIInterfaceOrientation"); }
            set { SetLong("UIInterfaceOrientation", value); }
        }

        /// <summary>
        /// Gets the name of a single launch image to be displayed when the application starts, or
        /// <c>null</c> if this property is not present.
        /// </summary>
        /// <remarks>
        /// As of iOS 8, use the <see cref="LaunchImages"/> property instead.
        /// </remarks>
        public string LaunchImageFile
        {
            // Kept for older bundles; newer ones list their images under the key read by
            // LaunchImages.
            get { return GetString("UILaunchImageFile"); }
            set { SetString("UILaunchImageFile", value); }
        }

        /// <summary>
        /// Gets an array containing the launch image assets to be displayed when the application is
        /// starting up.
        /// </summary>
        /// <remarks>
        /// This property is nullable as of iOS 8.
        /// </remarks>
        public IEnumerable<string> LaunchImages
        {
            // Returns whatever GetStringArray yields for a missing key, so callers should be ready
            // for an empty or null sequence.
            get { return GetStringArray("UILaunchImages"); }
        }

        /// <summary>
        /// Gets the name of the primary storyboard file, which is loaded at startup to open the
        /// window for the application or, or <c>null</c> if this key is not defined.
        /// </summary>
        public string MainStoryboardFile
        {
            // Holds the storyboard name as stored, with no file extension added or checked.
            get { return GetString("UIMainStoryboardFile"); }
            set { SetString("UIMainStoryboardFile", value); }
        }

        /// <summary>
        /// Gets a Boolean value indicating whether the application is a Newsstand application or not.
        /// </summary>
        public bool NewsstandApp
        {
            // Reads and writes only this flag; the Newsstand icon details are in
            // NewsstandIconPropertyList.
            get { return GetBoolean("UINewsstandApp"); }
            set { SetBoolean("UINewsstandApp", value); }
        }

        /// <summary>
        /// Gets a Boolean value indicating whether your application icons are prerendered with
        /// highlighting effects. The default is <c>false</c>, in which case the system creates the
        /// default highlighting effects for the application.
        /// </summary>
        public bool PrerenderedIcon
        {
            // When the key is absent this reads as false, so the system applies its own highlight.
            get { return GetBoolean("UIPrerenderedIcon"); }
            set { SetBoolean("UIPrerenderedIcon", value); }
        }

        /// <summary>
        /// Gets an array of strings indicating the device-related features that the application
        /// requires in order to run.
        /// </summary>
        public IEnumerable<string> RequiredDeviceCapabilities
        {
            // Capability names are returned as raw strings, with no validation against any known
            // list.
            get { return GetStringArray("UIRequiredDeviceCapabilities"); }
        }

        /// <summary>
        /// Gets a Boolean value indicated whether the application should stay connected to the network
        /// using Wi-Fi at all times.
        /// </summary>
        public bool RequiresPersistentWiFi
        {
            // Plain boolean accessor, so a missing key reads as the default value.
            get { return GetBoolean("UIRequiresPersistentWiFi"); }
            set { SetBoolean("UIRequiresPersistentWiFi", value); }
        }

        /// <summary>
        /// Gets a Boolean value indicating whether the status bar is initially hidden when the
        /// application launches.
        /// </summary>
        public bool StatusBarHidden
        {
            // Plain boolean accessor, so a missing key reads as the default value.
            get { return GetBoolean("UIStatusBarHidden"); }
            set { SetBoolean("UIStatusBarHidden", value); }
        }

        /// <summary>
        /// Gets the style of the status bar when the application starts.
        /// </summary>
        public long StatusBarStyle
        {
            // Same 16-bit read and long write mismatch as InterfaceOrientation.
            get { return GetInt16("UIStatusBarStyle"); }
            set { SetLong("UIStatusBarStyle", value); }
        }

        /// <summary>
        /// Gets an array of strings, each describing an external accessory protocol that an application
        /// supports for communicating with an external accessory.
        /// </summary>
        public IEnumerable<string> SupportedExternalAccessoryProtocols
        {
            // Protocol strings are returned exactly as stored in the plist.
            get { return GetStringArray("UISupportedExternalAccessoryProtocols"); }
        }

        /// <summary>
        /// Gets an array of constants specifying the orientations the application can initially
        /// present to the user.
        /// </summary>
        public IEnumerable<string> SupportedInterfaceOrientations
        {
            // Orientation constants come back as their plist string names, not as numeric values.
            get { return GetStringArray("UISupportedInterfaceOrientations"); }
        }

        /// <summary>
        /// Gets or sets a Boolean value indicating whether the view controller is responsible for
        /// updating the status bar appearance.
        /// </summary>
        public bool ViewControllerBasedStatusBarAppearance
        {
            // Plain boolean accessor, so a missing key reads as the default value.
            get { return GetBoolean("UIViewControllerBasedStatusBarAppearance"); }
            set { SetBoolean("UIViewControllerBasedStatusBarAppearance", value); }
        }

        /// <summary>
        /// Gets or sets a Boolean value indicating whether views will inherit anti-aliasing group
        /// behavior when they are composited.
        /// </summary>
        public bool ViewEdgeAntialiasing
        {
            // Plain boolean accessor, so a missing key reads as the default value.
            get { return GetBoolean("UIViewEdgeAntialiasing"); }
            set { SetBoolean("UIViewEdgeAntialiasing", value); }
        }

        /// <summary>
        /// Gets or sets a Boolean value indicating whether views will inherit group opacity behavior
        /// when they are composited.
        /// </summary>
        public bool ViewGroupOpacity
        {
            // Plain boolean accessor, so a missing key reads as the default value.
            get { return GetBoolean("UIViewGroupOpacity"); }
            set { SetBoolean("UIViewGroupOpacity", value); }
        }
    }
}
