using System.IO;

namespace Dalrilor.Common.IO
{
    /// <summary>
    /// A read-write <see cref="FileStream"/> on a new, empty temporary file, which is deleted when
    /// the stream is closed.
    /// </summary>
    public class TempFileStream : FileStream
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TempFileStream"/> class.
        /// </summary>
        public TempFileStream()
            : base(Path.GetTempFileName(), FileMode.Open, FileAccess.ReadWrite, FileShare.Read, 4096, FileOptions.DeleteOnClose)
        {
        }
    }
}
