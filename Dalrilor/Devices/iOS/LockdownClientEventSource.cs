/*
 * Logs the lifecycle of lockdown clients. LockdownClient calls CreatingLockdownClient in its
 * constructor before opening the native client, StartingService before starting a service, and
 * Disposing before releasing its handle. Like the other event sources, it writes nothing until
 * Logger is set on the shared Instance.
 */
using Microsoft.Extensions.Logging;

namespace Dalrilor.Devices.iOS
{
    internal class LockdownClientEventSource
    {
        public static LockdownClientEventSource Instance { get; private set; } = new LockdownClientEventSource();

        public ILogger Logger { get; set; }

        /// <summary>
        /// Logged before the native open call, so an entry here does not by itself show that the
        /// client was opened; a ThrowOnError failure can follow it.
        /// </summary>
        public void CreatingLockdownClient(string deviceName, bool withHandshake, bool ownsDevice)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(
                    LogLevel.Information,
                    new EventId(1, nameof(CreatingLockdownClient)),
                    "Creating a lockdown client for device  {0}, with handshake: {1}, owning device {2}",
                    deviceName,
                    withHandshake,
                    ownsDevice);
            }
        }

        public void StartingService(string deviceName, string identifier, bool withEscrowBag)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(2, nameof(StartingService)), "Starting service {1} on device {0}, with escrow bag: {2}", deviceName, identifier, withEscrowBag);
            }
        }

        public void Disposing(string deviceName)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(3, nameof(Disposing)), "Disposing lockdown client for device {0}", deviceName);
            }
        }

        private bool IsEnabled(LogLevel level)
        {
            // Null check first so an unset Logger makes every method a no-op instead of throwing.
            return this.Logger != null && this.Logger.IsEnabled(level);
        }
    }
}
