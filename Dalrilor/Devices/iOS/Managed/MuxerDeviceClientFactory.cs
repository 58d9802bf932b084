using Microsoft.Extensions.Logging.Abstractions;

namespace Dalrilor.Devices.iOS.Managed
{
    /// <summary>
    /// A factory for <see cref="MuxerDeviceClient"/> objects.
    /// </summary>
    public class MuxerDeviceClientFactory : IMuxerDeviceClientFactory
    {
        /// <summary>
        /// Creates a <see cref="MuxerDeviceClient"/>.
        /// </summary>
        /// <returns>
        /// The new instance of the <see cref="MuxerDeviceClient"/> class.
        /// </returns>
        public IMuxerDeviceClient Create()
        {
            // Uses a null logger, so clients made here log nothing.
            return new MuxerDeviceClient(NullLogger<MuxerDeviceClient>.Instance);
        }
    }
}
