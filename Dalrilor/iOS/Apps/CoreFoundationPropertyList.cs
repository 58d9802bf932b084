using System.Collections.Generic;
using System.IO;
using Claunia.PropertyList;

namespace Dalrilor.iOS.Apps
{
    /// <summary>
    /// Represents the Core Foundation keys (<c>CFBundle...</c>) of the Info.plist file of an iOS
    /// application bundle.
    /// </summary>
    public class CoreFoundationPropertyList : PropertyList
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CoreFoundationPropertyList"/> class.
        /// </summary>
        /// <param name="stream">
        /// The stream containing the serialized property list.
        /// </param>
        /// <param name="readOnly">
        /// A value indicating whether the property list should be opened in read-only mode.
        /// </param>
        public CoreFoundationPropertyList(Stream stream, bool readOnly) : base(stream, readOnly)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CoreFoundationPropertyList"/> class.
        /// </summary>
        /// <param name="dict">
        /// The <see cref="NSDictionary"/> containing the deserialized property list.
        /// </param>
        /// <param name="readOnly">
        /// A value indicating whether the property list should be opened in read-only mode.
        /// </param>
        public CoreFoundationPropertyList(NSDictionary dict, bool readOnly) : base(dict, readOnly)
        {
        }

        /// <summary>
        /// Gets or sets the bundle identifier, such as <c>com.example.app</c>.
        /// </summary>
        public string BundleIdentifier
        {
            get { return this.GetString("CFBundleIdentifier"); }
            set { this.SetString("CFBundleIdentifier", value); }
        }

        /// <summary>
        /// Gets or sets the build version of the bundle.
        /// </summary>
        public string BundleVersion
        {
            get { return this.GetString("CFBundleVersion"); }
            set { this.SetString("CFBundleVersion", value); }
        }

        /// <summary>
        /// Gets or sets the release version shown to users.
        /// </summary>
        public string BundleShortVersionString
        {
            get { return this.GetString("CFBundleShortVersionString"); }
            set { this.SetString("CFBundleShortVersionString", value); }
        }

        /// <summary>
        /// Gets or sets the name shown under the icon.
        /// </summary>
        public string BundleDisplayName
        {
            get { return this.GetString("CFBundleDisplayName"); }
            set { this.SetString("CFBundleDisplayName", value); }
        }

        /// <summary>
        /// Gets or sets the short name of the bundle.
        /// </summary>
        public string BundleName
        {
            get { return this.GetString("CFBundleName"); }
            set { this.SetString("CFBundleName", value); }
        }

        /// <summary>
        /// Gets or sets the name of the executable inside the bundle.
        /// </summary>
        public string BundleExecutable
        {
            get { return this.GetString("CFBundleExecutable"); }
            set { this.SetString("CFBundleExecutable", value); }
        }

        /// <summary>
        /// Gets or sets the file name of the icon (the key used before iOS 3.2).
        /// </summary>
        public string BundleIconFile
        {
            get { return this.GetString("CFBundleIconFile"); }
            set { this.SetString("CFBundleIconFile", value); }
        }

        /// <summary>
        /// Gets or sets the file names of the icons (the key used from iOS 3.2).
        /// </summary>
        public IEnumerable<string> BundleIconFiles
        {
            get { return this.GetStringArray("CFBundleIconFiles"); }
            set { this.SetStringArray("CFBundleIconFiles", value); }
        }

        /// <summary>
        /// Gets the icons dictionary (the key used from iOS 5), or <c>null</c> if the bundle has
        /// none.
        /// </summary>
        public BundleIconsPropertyList BundleIcons
        {
            get
            {
                NSDictionary dict = this.GetDict("CFBundleIcons");
                return dict == null ? null : new BundleIconsPropertyList(dict, this.ReadOnly);
            }
        }
    }
}
