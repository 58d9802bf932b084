/*
 * Writes Information-level log entries for AFC file transfers through one shared instance whose
 * Logger is set from outside. Each method first asks IsEnabled, so nothing is logged, and no
 * argument array is built, until a logger that accepts Information is assigned. Event ids run from
 * 1 to 10, one per method, and the method name is passed as the event name, so entries can be
 * filtered by either.
 */
using Microsoft.Extensions.Logging;
using Dalrilor.iOS.Instruments.Managed.Afc;

namespace Dalrilor.Devices.iOS
{
    internal class AfcClientEventSource
    {
        /// <summary>
        /// The property initializer creates this once and the setter is private, so every caller
        /// shares this instance and whatever Logger was assigned to it.
        /// </summary>
        public static AfcClientEventSource Instance { get; private set; } = new AfcClientEventSource();

        /// <summary>
        /// Stays null until assigned; while it is null, every logging method here does nothing
        /// instead of throwing.
        /// </summary>
        public ILogger Logger { get; set; }

        public void CreatingDirectoryIfRequired(string path)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(1, nameof(CreatingDirectoryIfRequired)), "Creating directory '{0}' if required", path);
            }
        }

        public void CreatingDirectory(string path)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(2, nameof(CreatingDirectory)), "Creating directory '{0}'", path);
            }
        }

        public void UploadingFolder(string source, string destination)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(3, nameof(UploadingFolder)), "Uploading folder '{0}' to '{1}'", source, destination);
            }
        }

        public void UploadingFile(string destination)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(4, nameof(UploadingFile)), "Uploading file '{0}'", destination);
            }
        }

        public void OpeningFile(string destination)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(5, nameof(OpeningFile)), "Opening file '{0}'", destination);
            }
        }

        /// <summary>
        /// The AfcStatus value is passed as a log argument, so each open attempt is recorded along
        /// with its result code.
        /// </summary>
        public void OpenedFile(string destination, AfcStatus status)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(6, nameof(OpenedFile)), "Opened file '{0}' - status code {1}.", destination, status);
            }
        }

        public void WritingFileChunk(string destination, int size)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(7, nameof(WritingFileChunk)), "Writing {1} bytes to file {0}.", destination, size);
            }
        }

        /// <summary>
        /// Pairs with WritingFileChunk: that method logs the requested size as an int, and this one
        /// logs the uint count reported after the write, plus the status.
        /// </summary>
        public void WrittenFileChunk(string destination, uint written, AfcStatus status)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(8, nameof(WrittenFileChunk)), "Written {1} bytes to file {0} - status code {2}.", destination, written, status);
            }
        }

        public void ClosingFile(string destination)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(9, nameof(ClosingFile)), "Closing file '{0}'", destination);
            }
        }

        public void UploadedFile(string destination)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(10, nameof(UploadedFile)), "Uploaded file '{0}'", destination);
            }
        }

        /// <summary>
        /// Checks for null before asking the logger, so a missing Logger disables logging instead
        /// of raising a NullReferenceException. Level filtering is left to the logger's own
        /// configuration.
        /// </summary>
        private bool IsEnabled(LogLevel level) => this.Logger != null && this.Logger.IsEnabled(level);
    }
}
