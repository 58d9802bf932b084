using System.Collections.Generic;
using Claunia.PropertyList;

namespace Dalrilor.iOS.Apps
{
    /// <summary>
    /// Represents the <c>CFBundlePrimaryIcon</c> dictionary inside <c>CFBundleIcons</c>.
    /// </summary>
    public class PrimaryIconPropertyList : PropertyList
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PrimaryIconPropertyList"/> class.
        /// </summary>
        /// <param name="dict">
        /// The <see cref="NSDictionary"/> containing the deserialized property list.
        /// </param>
        /// <param name="readOnly">
        /// A value indicating whether the property list should be opened in read-only mode.
        /// </param>
        public PrimaryIconPropertyList(NSDictionary dict, bool readOnly) : base(dict, readOnly)
        {
        }

        /// <summary>
        /// Gets or sets the file names of the icons.
        /// </summary>
        public IEnumerable<string> BundleIconFiles
        {
            get { return this.GetStringArray("CFBundleIconFiles"); }
            set { this.SetStringArray("CFBundleIconFiles", value); }
        }
    }
}
