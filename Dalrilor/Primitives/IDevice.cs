using System;
using System.ComponentModel;
using System.Drawing;
using Nito.AsyncEx;

namespace Dalrilor.Primitives
{
    /// <summary>
    /// A device (phone, tablet, emulator or simulator) that a device provider offers.
    /// </summary>
    public interface IDevice : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised when <see cref="State"/> changes; the sender is the device.
        /// </summary>
        event EventHandler StateChanged;

        /// <summary>
        /// Gets the id of the provider that offers the device.
        /// </summary>
        Guid ProviderId { get; }

        /// <summary>
        /// Gets the id that tells the device apart from all others.
        /// </summary>
        string UniqueId { get; }

        /// <summary>
        /// Gets the serial number (Android) or UDID (iOS) of the device.
        /// </summary>
        string SerialNumber { get; }

        /// <summary>
        /// Gets the name of the device.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the manufacturer of the device.
        /// </summary>
        string Manufacturer { get; }

        /// <summary>
        /// Gets the model of the device.
        /// </summary>
        string Model { get; }

        /// <summary>
        /// Gets the kind of device.
        /// </summary>
        DeviceType Type { get; }

        /// <summary>
        /// Gets the state of the device.
        /// </summary>
        DeviceState State { get; }

        /// <summary>
        /// Gets the operating system and processor of the device.
        /// </summary>
        DeviceConfiguration Configuration { get; }

        /// <summary>
        /// Gets the size of the screen in its natural (portrait) orientation.
        /// </summary>
        Rectangle Resolution { get; }

        /// <summary>
        /// Gets or sets the current rotation of the screen.
        /// </summary>
        DeviceRotation DeviceRotation { get; set; }

        /// <summary>
        /// Gets the size of the screen as it is turned now: <see cref="Resolution"/> with width
        /// and height swapped in landscape.
        /// </summary>
        Rectangle ViewPort { get; }

        /// <summary>
        /// Gets the lock that callers hold while they do work on the device that must not run
        /// twice at once (such as installing an application).
        /// </summary>
        AsyncLock Lock { get; }
    }
}
