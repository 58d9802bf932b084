namespace Dalrilor.Devices.iOS.Managed
{
    /// <summary>
    /// Creates <see cref="IMuxerDeviceClient"/> objects.
    /// </summary>
    public interface IMuxerDeviceClientFactory
    {
        /// <summary>
        /// Creates a new <see cref="IMuxerDeviceClient"/>.
        /// </summary>
        /// <returns>
        /// The new client.
        /// </returns>
        IMuxerDeviceClient Create();
    }
}
