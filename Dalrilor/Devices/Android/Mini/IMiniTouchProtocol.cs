namespace Dalrilor.Devices.Android.Mini
{
    /// <summary>
    /// Provides a protocol to communicate with minitouch.
    /// </summary>
    internal interface IMiniTouchProtocol : IAndroidTouchProtocol
    {
        /// <summary>
        /// Gets the <see cref="MiniTouchArguments"/> of the minitouch service for the current
        /// device.
        /// </summary>
        MiniTouchArguments Arguments { get; }

        /// <summary>
        /// Reads the version of minitouch from the the current <see cref="MiniTouchProtocol"/>.
        /// </summary>
        /// <returns>
        /// The version that was read.
        /// </returns>
        int ReadVersion();

        /// <summary>
        /// Reads the parameters from minitouch from the the current <see cref="MiniTouchProtocol"/>.
        /// </summary>
        /// <returns>
        /// The parameters of minitouch.
        /// </returns>
        MiniTouchArguments ReadArguments();

        /// <summary>
        /// Reads the process id from the current <see cref="MiniTouchProtocol"/>.
        /// </summary>
        /// <returns>
        /// The process id that was read.
        /// </returns>
        int ReadPid();
    }
}
