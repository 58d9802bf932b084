using System.IO;

namespace Dalrilor.iOS.Apps
{
    /// <summary>
    /// The <c>developer/accounts.plist</c> file of a developer profile package, which lists the
    /// developer accounts the package was exported from.
    /// </summary>
    public class AccountsPropertyList : PropertyList
    {
        /// <summary>
        /// Parses the property list from the stream, read-only.
        /// </summary>
        /// <param name="stream">The property list.</param>
        public AccountsPropertyList(Stream stream)
            : base(stream)
        {
        }
    }
}
