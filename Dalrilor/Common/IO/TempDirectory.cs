using System;
using System.IO;

namespace Dalrilor.Common.IO
{
    /// <summary>
    /// A new, empty directory in the temporary folder, deleted with its content on dispose.
    /// </summary>
    public class TempDirectory : IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TempDirectory"/> class, creating the directory.
        /// </summary>
        public TempDirectory()
        {
            this.FileName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(this.FileName);
        }

        /// <summary>
        /// Gets the full path of the directory; <c>null</c> once disposed.
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// Deletes the directory and its content; failures to delete are ignored.
        /// </summary>
        public void Dispose()
        {
            if (this.FileName == null)
            {
                return;
            }

            try
            {
                Directory.Delete(this.FileName, true);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }

            this.FileName = null;
        }
    }
}
