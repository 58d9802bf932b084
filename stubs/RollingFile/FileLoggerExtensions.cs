// Stand-in for NetEscapades.Extensions.Logging.RollingFile: the AddFile extension that registers
// the rolling file logger.
namespace NetEscapades.Extensions.Logging.RollingFile
{
    using System;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Logging;

    /// <summary>
    /// Registers the rolling file logger.
    /// </summary>
    public static class FileLoggerExtensions
    {
        /// <summary>
        /// Adds a <see cref="FileLoggerProvider"/> configured by <paramref name="configure"/>.
        /// </summary>
        public static ILoggingBuilder AddFile(this ILoggingBuilder builder, Action<FileLoggerOptions> configure)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            builder.Services.AddSingleton<ILoggerProvider, FileLoggerProvider>();
            builder.Services.Configure(configure);
            return builder;
        }
    }
}
