using Microsoft.Extensions.Logging;
using Dalrilor.Devices.Android;
using Dalrilor.Devices.Android.Mini;
using Dalrilor.Devices.Android.ScrCpy;
using Dalrilor.Devices.iOS;
using Dalrilor.Devices.iOS.Instruments;
using System;

namespace Dalrilor.Devices
{
    /// <summary>
    /// Provides methods to associate <see cref="ILogger"/> implementations to
    /// all loggers in the <see cref="Dalrilor.Devices"/> namespace.
    /// </summary>
    public static class DevicesEventSources
    {
        /// <summary>
        /// Associate the specified <paramref name="loggerFactory"/> to all loggers
        /// in the <see cref="Dalrilor.Devices"/> namespace.
        /// </summary>
        /// <param name="loggerFactory"></param>
        public static void Initialize(ILoggerFactory loggerFactory)
        {
            // Throwing before any assignment means a null factory leaves every existing logger in
            // place. Each event source is a single shared instance, so a later call replaces the
            // loggers for the whole namespace.
            if (loggerFactory == null)
            {
                throw new ArgumentNullException(nameof(loggerFactory));
            }

            // Android
            AndroidEventSource.Instance.Logger = loggerFactory.CreateLogger<AndroidEventSource>();
            // Logger categories come from the event source type names, so filters in the factory
            // can target each source.
            LocalDeviceProviderEventSource.Instance.Logger = loggerFactory.CreateLogger<LocalDeviceProviderEventSource>();

            // iOS
            DispatcherEventSource.Instance.Logger = loggerFactory.CreateLogger<DispatcherEventSource>();
            DeviceCollectionEventSource.Instance.Logger = loggerFactory.CreateLogger<DeviceCollectionEventSource>();
            DeviceProviderEventSource.Instance.Logger = loggerFactory.CreateLogger<DeviceProviderEventSource>();
            MobileDeviceEventSource.Instance.Logger = loggerFactory.CreateLogger<MobileDeviceEventSource>();

            // Mini
            MiniCapEventSource.Instance.Logger = loggerFactory.CreateLogger<MiniCapEventSource>();

            // ScrCpy
            ScrCpyClientEventSource.Instance.Logger = loggerFactory.CreateLogger<ScrCpyClientEventSource>();
        }
    }
}
