using System;

namespace Dalrilor.Devices.iOS
{
    /// <summary>
    /// A set of extension methods for the <see cref="LockdownClient"/> class.
    /// </summary>
    public static class LockdownClientExtensions
    {
        /// <summary>
        /// Gets the value of the specified domain and key, if present. Leave both parameters empty to
        /// get all device info as dictionary. May only be called from inside an event callback.
        /// </summary>
        /// <param name="client">
        /// The lockdown client for which to get the device info.
        /// </param>
        /// <returns>
        /// The device info for the device to which this lockdown client is connected.
        /// </returns>
        public static string GetDeviceInfo(this ILockdownClient client)
        {
            // Checked explicitly because an extension method can be invoked on a null reference
            // without an immediate NullReferenceException.
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            // A null domain and a null key together return every value as one XML dictionary
            // string.
            return client.GetDeviceInfo(null, null);
        }

        /// <summary>
        /// Gets the value of the specified domain and key, if present. Leave both parameters empty to
        /// get all device info as dictionary. May only be called from inside an event callback.
        /// </summary>
        /// <param name="client">
        /// The lockdown client for which to get the device info.
        /// </param>
        /// <param name="domain">
        /// The domain to search.
        /// </param>
        /// <returns>
        /// The value of the specified domain and key, if present.
        /// </returns>
        public static string GetDeviceInfo(this ILockdownClient client, string domain)
        {
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            // A null key returns the whole domain, such as the com.apple.mobile.iTunes dictionary
            // that MobileDevice.GetResolution parses for the screen size.
            return client.GetDeviceInfo(domain, null);
        }
    }
}
