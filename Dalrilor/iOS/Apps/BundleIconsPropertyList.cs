using Claunia.PropertyList;

namespace Dalrilor.iOS.Apps
{
    /// <summary>
    /// Represents the <c>CFBundleIcons</c> dictionary of an Info.plist file.
    /// </summary>
    public class BundleIconsPropertyList : PropertyList
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BundleIconsPropertyList"/> class.
        /// </summary>
        /// <param name="dict">
        /// The <see cref="NSDictionary"/> containing the deserialized property list.
        /// </param>
        /// <param name="readOnly">
        /// A value indicating whether the property list should be opened in read-only mode.
        /// </param>
        public BundleIconsPropertyList(NSDictionary dict, bool readOnly) : base(dict, readOnly)
        {
        }

        /// <summary>
        /// Gets the primary icon (<c>CFBundlePrimaryIcon</c>), or <c>null</c> if there is none.
        /// </summary>
        public PrimaryIconPropertyList BundlePrimaryIcon
        {
            get
            {
                NSDictionary dict = this.GetDict("CFBundlePrimaryIcon");
                return dict == null ? null : new PrimaryIconPropertyList(dict, this.ReadOnly);
            }
        }
    }
}
