using Dalrilor.Primitives;
using System;
using System.Collections.Generic;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Resolves device providers by device or by identifier and exposes the devices they report as
    /// one combined collection.
    /// </summary>
    public interface IDeviceProviderFactory
    {
        /// <summary>
        /// The devices from all providers, gathered into a single collection.
        /// </summary>
        CompositeDeviceCollection Devices { get; }

        /// <summary>
        /// Every registered provider; the GetProvider overloads search among these.
        /// </summary>
        IEnumerable<IDeviceProvider> Providers { get; }

        /// <summary>
        /// Gets a device provider which can provision the supplied device.
        /// </summary>
        /// <param name="device">The device to find a provider for.</param>
        /// <param name="throwIfNotFound">
        /// <c>true</c> if an <see cref="ArgumentException"/> should be thrown when
        /// no suitable provider was found; otherwise <c>false</c>.
        /// </param>
        /// <returns>
        /// A device provider which can provision the supplied device.
        /// </returns>
        IDeviceProvider GetProvider(IDevice device, bool throwIfNotFound = false);

        /// <summary>
        /// Gets the device provider associated with the supplied identifier.
        /// </summary>
        /// <param name="id">The identifier of the provider you need.</param>
        /// <returns>The matching <see cref="IDeviceProvider"/>.</returns>
        IDeviceProvider GetProvider(Guid id);

        /// <summary>
        /// Gets the device provider associated with the supplied identifier.
        /// </summary>
        /// <param name="id">The identifier of the provider you need.</param>
        /// <returns>The matching <see cref="IDeviceProvider"/>.</returns>
        /// <param name="throwIfNotFound">
        /// <c>true</c> if an <see cref="ArgumentException"/> should be thrown when
        /// no suitable provider was found; otherwise <c>false</c>.
        /// </param>
        IDeviceProvider GetProvider(Guid? id, bool throwIfNotFound = false);

        /// <summary>
        /// Gets the device with the specified unique ID. You should usually use
        /// <see cref="GetDevice(Guid, string)"/> to get a device instead.
        /// </summary>
        /// <param name="uniqueId">
        /// The unique ID of the device for which to get an instance.
        /// </param>
        /// <returns>
        /// An instance for the device with the unique ID specified in
        /// <paramref name="uniqueId"/>, or <c>null</c> if no device with the
        /// specified unique ID was found.
        /// </returns>
        IDevice GetDeviceByUniqueId(string uniqueId);

        /// <summary>
        /// Creates a device instance under the hood for the given value.
        /// </summary>
        /// <param name="providerId">
        /// The <see cref="IDeviceProvider.Id"/> of the <see cref="IDeviceProvider"/>
        /// which the device resides on.
        /// </param>
        /// <param name="uniqueId">
        /// A value that uniquely identifies a device.
        /// </param>
        /// <returns>
        /// A device instance for the device specified by
        /// <paramref name="providerId"/> and <paramref name="uniqueId"/>.
        /// </returns>
        IDevice GetDevice(Guid providerId, string uniqueId);
    }
}
