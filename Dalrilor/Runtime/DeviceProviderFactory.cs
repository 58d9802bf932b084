using Dalrilor.Common;
using Dalrilor.Primitives;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Holds the device providers the program runs, leaving out those which the settings disable,
    /// and gathers their devices into one collection.
    /// </summary>
    public class DeviceProviderFactory : IDeviceProviderFactory
    {
        private readonly Collection<IDeviceProvider> providers = new Collection<IDeviceProvider>();

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceProviderFactory"/> class.
        /// </summary>
        /// <param name="providers">
        /// The device providers the program runs.
        /// </param>
        /// <param name="settings">
        /// The settings, whose <see cref="ISettings.DisabledDeviceProviders"/> are left out.
        /// </param>
        public DeviceProviderFactory(IEnumerable<IDeviceProvider> providers, ISettings settings)
        {
            if (providers == null)
            {
                throw new ArgumentNullException(nameof(providers));
            }

            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            foreach (var provider in providers.Where(p => !settings.DisabledDeviceProviders.Contains(p.Id)))
            {
                this.providers.Add(provider);
                this.Devices.AddSource(provider.Devices);
            }
        }

        /// <inheritdoc/>
        public CompositeDeviceCollection Devices { get; } = new CompositeDeviceCollection();

        /// <inheritdoc/>
        public IEnumerable<IDeviceProvider> Providers => this.providers;

        /// <inheritdoc/>
        public IDeviceProvider GetProvider(IDevice device, bool throwIfNotFound = false)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            return this.GetProvider(device.ProviderId, throwIfNotFound);
        }

        /// <inheritdoc/>
        public IDeviceProvider GetProvider(Guid id)
        {
            return this.GetProvider(id, true);
        }

        /// <inheritdoc/>
        public IDeviceProvider GetProvider(Guid? id, bool throwIfNotFound = false)
        {
            var provider = this.providers.FirstOrDefault(p => p.Id == id);

            if (provider == null && throwIfNotFound)
            {
                throw new ArgumentException($"There is no device provider with ID {id}.", nameof(id));
            }

            return provider;
        }

        /// <inheritdoc/>
        public IDevice GetDeviceByUniqueId(string uniqueId)
        {
            return this.Devices.GetDeviceByUniqueId(uniqueId);
        }

        /// <inheritdoc/>
        public IDevice GetDevice(Guid providerId, string uniqueId)
        {
            return this.GetProvider(providerId, false)?.Devices.GetDeviceByUniqueId(uniqueId);
        }
    }
}
