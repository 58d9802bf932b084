using System.Collections.Generic;

namespace Dalrilor.Common.Android
{
    /// <summary>
    /// A set of resource qualifiers (such as <c>en-rUS-land-hdpi</c>): either the configuration
    /// of one entry set in a resource table, with the resources it holds, or the configuration of
    /// a device. A qualifier left at 0, <c>null</c> or <c>Any</c> is not specified.
    /// </summary>
    public class ResourceConfig
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceConfig"/> class, which describes
        /// a device.
        /// </summary>
        public ResourceConfig()
        {
            this.Resources = new List<ResourceValue>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceConfig"/> class, which holds
        /// resources of a type in a resource table.
        /// </summary>
        /// <param name="type">
        /// The resource type the configuration belongs to.
        /// </param>
        public ResourceConfig(ResourceType type)
            : this()
        {
            this.Type = type;
        }

        /// <summary>
        /// Gets the resource type the configuration belongs to; <c>null</c> for a device.
        /// </summary>
        public ResourceType Type { get; private set; }

        /// <summary>
        /// Gets the resources that have a value in this configuration.
        /// </summary>
        public List<ResourceValue> Resources { get; private set; }

        /// <summary>
        /// Gets or sets the mobile country code.
        /// </summary>
        public ushort Mcc { get; set; }

        /// <summary>
        /// Gets or sets the mobile network code.
        /// </summary>
        public ushort Mnc { get; set; }

        /// <summary>
        /// Gets or sets the language code, such as <c>en</c>.
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// Gets or sets the region code, such as <c>US</c>.
        /// </summary>
        public string Region { get; set; }

        /// <summary>
        /// Gets or sets the layout direction.
        /// </summary>
        public LayoutDirection LayoutDirection { get; set; }

        /// <summary>
        /// Gets or sets the smallest width, in dp.
        /// </summary>
        public int SmallestWidth { get; set; }

        /// <summary>
        /// Gets or sets the available width, in dp.
        /// </summary>
        public int AvailableWidth { get; set; }

        /// <summary>
        /// Gets or sets the available height, in dp.
        /// </summary>
        public int AvailableHeight { get; set; }

        /// <summary>
        /// Gets or sets the screen size class.
        /// </summary>
        public ScreenSize ScreenSize { get; set; }

        /// <summary>
        /// Gets or sets the screen aspect (long or not long).
        /// </summary>
        public ScreenAspect ScreenAspect { get; set; }

        /// <summary>
        /// Gets or sets the screen orientation.
        /// </summary>
        public ScreenOrientation ScreenOrientation { get; set; }

        /// <summary>
        /// Gets or sets the UI mode (car, desk, television, ...).
        /// </summary>
        public UIMode UIMode { get; set; }

        /// <summary>
        /// Gets or sets the night mode.
        /// </summary>
        public NightMode NightMode { get; set; }

        /// <summary>
        /// Gets or sets the screen pixel density.
        /// </summary>
        public ScreenPixelDensity ScreenPixelDensity { get; set; }

        /// <summary>
        /// Gets or sets the touch screen type.
        /// </summary>
        public TouchScreenType TouchScreenType { get; set; }

        /// <summary>
        /// Gets or sets the keyboard availability.
        /// </summary>
        public KeyboardAvailability KeyboardAvailability { get; set; }

        /// <summary>
        /// Gets or sets the primary text input method.
        /// </summary>
        public PrimaryTextInputMethod PrimaryTextInputMethod { get; set; }

        /// <summary>
        /// Gets or sets the navigation key availability.
        /// </summary>
        public NavigationKeyAvailability NavigationKeyAvailability { get; set; }

        /// <summary>
        /// Gets or sets the primary non-touch navigation method.
        /// </summary>
        public NonTouchNavigationMethod NonTouchNavigationMethod { get; set; }

        /// <summary>
        /// Gets or sets the platform version (API level).
        /// </summary>
        public int PlatformVersion { get; set; }
    }
}
