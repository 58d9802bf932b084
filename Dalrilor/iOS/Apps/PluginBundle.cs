/*
 * Treats a bundle as an application extension only when the parent directory of its Root path ends
 * in ".appex".
 */
using
 System.IO;

namespace Dalrilor.iOS.Apps
{
    internal class PluginBundle : Bundle, IPluginBundle, IIpaPackage
    {
        public PluginBundle(IpaPackage parent, string root) : base(parent, root)
        {
        }

        /// <summary>
        /// Root "Payload/A.appex/" gives parent "Payload/A.appex", whose extension ".appex"
        /// matches; the comparison is ordinal and case-sensitive.
        /// </summary>
        public bool IsApplicationExtension => string.Equals(Path.GetExtension(Path.GetDirectoryName(this.Root)), ".appex");

        bool IIpaPackage.ReadOnly => base.ReadOnly;
    }
}
