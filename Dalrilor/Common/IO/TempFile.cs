using System;
using System.IO;

namespace Dalrilor.Common.IO
{
    /// <summary>
    /// Creates an empty temporary file, and deletes it when disposed.
    /// </summary>
    public class TempFile : IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TempFile"/> class. The file exists, empty,
        /// once the constructor returns.
        /// </summary>
        public TempFile()
        {
            this.FileName = Path.GetTempFileName();
        }

        /// <summary>
        /// Gets the full path of the temporary file.
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// Deletes the temporary file. A file that is still open elsewhere is left behind.
        /// </summary>
        public void Dispose()
        {
            if (this.FileName == null)
            {
                return;
            }

            try
            {
                File.Delete(this.FileName);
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
