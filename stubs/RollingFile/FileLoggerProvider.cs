// Stand-in for NetEscapades.Extensions.Logging.RollingFile: a logger provider that writes every
// message to rolling files, one series per period, split at the size limit, oldest deleted past the
// retained count.
namespace NetEscapades.Extensions.Logging.RollingFile
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Microsoft.Extensions.Logging;
    using Microsoft.Extensions.Options;

    /// <summary>
    /// Writes log messages as UTF-8 to files named FileName + yyyyMMdd (+ "_n" past the size limit)
    /// + "." + Extension in LogDirectory. Writes are synchronous and serialized.
    /// </summary>
    [ProviderAlias("File")]
    public class FileLoggerProvider : ILoggerProvider
    {
        private readonly FileLoggerOptions options;
        private readonly object writeLock = new object();
        private FileStream stream;
        private string currentPeriod;
        private int currentIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileLoggerProvider"/> class.
        /// </summary>
        public FileLoggerProvider(IOptions<FileLoggerOptions> options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            this.options = options.Value;
        }

        /// <inheritdoc/>
        public ILogger CreateLogger(string categoryName)
        {
            return new FileLogger(this, categoryName);
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            lock (this.writeLock)
            {
                this.stream?.Dispose();
                this.stream = null;
                this.currentPeriod = null;
            }
        }

        /// <summary>
        /// Appends one entry. A new period starts at the last file of that period already on disk;
        /// an entry that would take a non-empty file past the size limit goes to the next file.
        /// </summary>
        internal void Write(DateTimeOffset timestamp, string entry)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(entry);

            lock (this.writeLock)
            {
                string period = this.options.FileName + timestamp.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                if (period != this.currentPeriod)
                {
                    Directory.CreateDirectory(this.options.LogDirectory);
                    this.currentPeriod = period;
                    this.currentIndex = this.GetLastIndex(period);
                    this.Open();
                }

                while (this.options.FileSizeLimit != null
                    && this.stream.Length > 0
                    && this.stream.Length + bytes.Length > this.options.FileSizeLimit.Value)
                {
                    this.currentIndex++;
                    this.Open();
                }

                this.stream.Write(bytes, 0, bytes.Length);
                this.stream.Flush();
            }
        }

        /// <summary>
        /// Opens the file of the current period and index for appending, and deletes the files past
        /// the retained count.
        /// </summary>
        private void Open()
        {
            this.stream?.Dispose();
            string suffix = this.currentIndex == 0 ? string.Empty : "_" + this.currentIndex.ToString(CultureInfo.InvariantCulture);
            string path = Path.Combine(this.options.LogDirectory, this.currentPeriod + suffix + "." + this.options.Extension);
            this.stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);

            if (this.options.RetainedFileCountLimit == null)
            {
                return;
            }

            var older = new DirectoryInfo(this.options.LogDirectory)
                .GetFiles(this.options.FileName + "*." + this.options.Extension)
                .Where(f => f.FullName != Path.GetFullPath(path))
                .OrderByDescending(f => f.LastWriteTimeUtc)
                .Skip(Math.Max(this.options.RetainedFileCountLimit.Value - 1, 0));

            foreach (FileInfo file in older)
            {
                file.Delete();
            }
        }

        /// <summary>
        /// The highest index of the files of <paramref name="period"/> on disk; 0 when there are
        /// none.
        /// </summary>
        private int GetLastIndex(string period)
        {
            int last = 0;
            string extension = "." + this.options.Extension;
            foreach (string file in Directory.GetFiles(this.options.LogDirectory, period + "_*" + extension))
            {
                string name = Path.GetFileName(file);
                string index = name.Substring(period.Length + 1, name.Length - period.Length - 1 - extension.Length);
                if (int.TryParse(index, NumberStyles.None, CultureInfo.InvariantCulture, out int value) && value > last)
                {
                    last = value;
                }
            }

            return last;
        }

        /// <summary>
        /// A logger of one category that hands its entries to the provider.
        /// </summary>
        private class FileLogger : ILogger
        {
            private readonly FileLoggerProvider provider;
            private readonly string category;

            public FileLogger(FileLoggerProvider provider, string category)
            {
                this.provider = provider;
                this.category = category;
            }

            public IDisposable BeginScope<TState>(TState state)
            {
                return null;
            }

            public bool IsEnabled(LogLevel logLevel)
            {
                return logLevel != LogLevel.None;
            }

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                if (!this.IsEnabled(logLevel))
                {
                    return;
                }

                DateTimeOffset timestamp = DateTimeOffset.Now;
                var entry = new StringBuilder();
                entry.Append(timestamp.ToString("yyyy-MM-dd HH:mm:ss.fff zzz", CultureInfo.InvariantCulture));
                entry.Append(" [").Append(logLevel).Append("] ").Append(this.category).Append(": ");
                entry.AppendLine(formatter(state, exception));
                if (exception != null)
                {
                    entry.AppendLine(exception.ToString());
                }

                this.provider.Write(timestamp, entry.ToString());
            }
        }
    }
}
