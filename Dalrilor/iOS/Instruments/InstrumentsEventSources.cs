using System;
using Microsoft.Extensions.Logging;
using Dalrilor.Devices.iOS.Instruments;
using Dalrilor.Devices.iOS;

namespace Dalrilor.iOS.Instruments
{
    /// <summary>
    /// Provides enables Dalrilor iOS.Instruments to write logging information to an <see cref="ILogger"/>. 
    /// </summary>
    public static class InstrumentsEventSources
    {
        /// <summary>
        /// Initialize Dalrilor iOS.Instruments event sources to write logging information to the
        /// specified <see cref="ILoggerFactory"/>.
        /// </summary>
        /// <param name="loggerFactory"></param>
        public static void Initialize(ILoggerFactory loggerFactory)
        {
            // Rejects null before any logger is assigned, so no source is left half set up.
            if (loggerFactory == null)
            {
                throw new ArgumentNullException(nameof(loggerFactory));
            }

            // Each source gets a logger whose category is its own type name, so their output can
            // be filtered apart. Sources not listed here keep whatever logger they had before.
            Dalrilor.Instruments.InstrumentsEventSource.Instance.Logger = loggerFactory.CreateLogger<Dalrilor.Instruments.InstrumentsEventSource>();
            Dalrilor.Instruments.XcuiTest.XcuiTestEventSource.Instance.Logger = loggerFactory.CreateLogger<Dalrilor.Instruments.XcuiTest.XcuiTestEventSource>();
            DispatcherEventSource.Instance.Logger = loggerFactory.CreateLogger<DispatcherEventSource>();
            ApplicationInstallerEventSource.Instance.Logger = loggerFactory.CreateLogger<ApplicationInstallerEventSource>();
            DeveloperImageEventSource.Instance.Logger = loggerFactory.CreateLogger<DeveloperImageEventSource>();
            AfcClientEventSource.Instance.Logger = loggerFactory.CreateLogger<AfcClientEventSource>();
        }
    }
}
