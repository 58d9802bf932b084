using System.Collections.Generic;
using Claunia.PropertyList;

namespace Dalrilor.iOS.Apps
{
    /// <summary>
    /// Represents the properties in the Info.plist file about the Newsstand icon used by Newsstand
    /// applications.
    /// </summary>
    public class NewsstandIconPropertyList : PropertyList
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NewsstandIconPropertyList"/> class.
        /// </summary>
        /// <param name="dict">
        /// The <see cref="NSDictionary"/> containing the deserialized property list.
        /// </param>
        /// <param name="readOnly">
        /// A value indicating whether the property list should be opened in read-only mode.
        /// </param>
        public NewsstandIconPropertyList(NSDictionary dict, bool readOnly) : base(dict, readOnly)
        {
        }

        /// <summary>
        /// Gets or sets the list of file names.
        /// </summary>
        public IEnumerable<string> BundleIconFiles
        {
            // Lists only the names as stored; no @2x or @3x variants are expanded here.
            get { return GetStringArray("CFBundleIconFiles"); }
            set { SetStringArray("CFBundleIconFiles", value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the cover is magazine like, or newspaper like.
        /// If newspaper like, display in two rows, otherwise a single row. Defaults to a single row.
        /// </summary>
        public string NewsstandBindingType
        {
            // Stored as a raw string with no check against the allowed binding types.
            get { return GetString("UINewsstandBindingType"); }
            set { SetString("UINewsstandBindingType", value); }
        }

        /// <summary>
        /// Gets or sets the edge along which the cover is bound.
        /// </summary>
        public string NewsstandBindingEdge
        {
            // Stored as a raw string with no check against the allowed edges.
            get { return GetString("UINewsstandBindingEdge"); }
            set { SetString("UINewsstandBindingEdge", value); }
        }
    }
}
