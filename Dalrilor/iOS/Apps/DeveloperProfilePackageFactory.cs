/*
 * Opens developer profile packages either over a caller-owned stream, read-only, or from a file
 * path the package then owns.
 */
using Dalrilor.iOS.Apps;
using System.IO;

namespace Dalrilor.iOS.Apps
{
    public class DeveloperProfilePackageFactory
    {
        public virtual IDeveloperProfilePackage Open(Stream stream, string password)
        {
            return new DeveloperProfilePackage(stream, password);
        }

        public virtual IDeveloperProfilePackage Open(string path, string password, bool readOnly)
        {
            // Read-only opens share reading; writable opens lock out other users of the file.
            var stream = File.Open(path, FileMode.Open, readOnly ? FileAccess.Read : FileAccess.ReadWrite, readOnly ? FileShare.Read : FileShare.None);

            return new DeveloperProfilePackage(stream, password, readOnly, true);
        }
    }
}
