using iMobileDevice;
using System;

namespace Dalrilor.Devices.iOS
{
    public interface ILockdownClient : IDisposable
    {
        IMobileDevice Device { get; }

        /// <summary>
        /// Starts a specific service on the device.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the service to start.
        /// </param>
        /// <param name="withEscrowBag">
        /// <see langword="true"/> if the services is run with an escrow bag;
        /// <see langword="false"/> if the service is run without an escrow bag.
        /// </param>
        IServiceDescriptor StartService(string identifier, bool withEscrowBag);

        /// <summary>
        /// Looks up a single value by domain and key and returns it as a string.
        /// </summary>
        string GetDeviceInfo(string domain, string key);
    }
}
