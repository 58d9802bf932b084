// Stand-in for NetEscapades.Extensions.Logging.RollingFile: the options of the rolling file logger
// that the project sets.
namespace NetEscapades.Extensions.Logging.RollingFile
{
    /// <summary>
    /// How often a new log file is started.
    /// </summary>
    public enum PeriodicityOptions
    {
        /// <summary>
        /// One file (or, past the size limit, several) a day.
        /// </summary>
        Daily,
    }

    /// <summary>
    /// Where and how the rolling file logger writes.
    /// </summary>
    public class FileLoggerOptions
    {
        /// <summary>
        /// Gets or sets the start of every file name; the period and the extension follow it.
        /// </summary>
        public string FileName { get; set; } = "logs-";

        /// <summary>
        /// Gets or sets the directory of the files; it is created when missing.
        /// </summary>
        public string LogDirectory { get; set; } = "Logs";

        /// <summary>
        /// Gets or sets the extension, without the dot.
        /// </summary>
        public string Extension { get; set; } = "txt";

        /// <summary>
        /// Gets or sets the size in bytes past which a further file of the same period is started;
        /// null for no limit.
        /// </summary>
        public int? FileSizeLimit { get; set; }

        /// <summary>
        /// Gets or sets how many files are kept; older ones are deleted. Null keeps all.
        /// </summary>
        public int? RetainedFileCountLimit { get; set; }

        /// <summary>
        /// Gets or sets how often a new file is started.
        /// </summary>
        public PeriodicityOptions Periodicity { get; set; } = PeriodicityOptions.Daily;
    }
}
