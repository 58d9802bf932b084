using Claunia.PropertyList;
using Dalrilor.iOS.Apps;
using System;

namespace Dalrilor.Devices.iOS
{
    /// <summary>
    /// The version property list found in a developer disk image: a SystemVersion.plist, which holds
    /// ProductVersion, or a version.plist-style list, which holds PlatformVersion. Absent keys read as null.
    /// </summary>
    public class SystemVersionPropertyList : PropertyList
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SystemVersionPropertyList"/> class.
        /// </summary>
        /// <param name="dict">The dictionary for wich to wrap.</param>
        public SystemVersionPropertyList(NSDictionary dict)
            : base(dict)
        {
        }

        /// <summary>
        /// Gets the ProductVersion key, such as 12.1; <see langword="null"/> when the key is absent.
        /// new Version throws on a value such as "9.2b3".
        /// </summary>
        public Version ProductVersion => this.GetString("ProductVersion") is string version ? new Version(version) : null;

        /// <summary>
        /// Gets the PlatformVersion key; <see langword="null"/> when the key is absent.
        /// </summary>
        public string PlatformVersion => this.GetString("PlatformVersion");
    }
}
