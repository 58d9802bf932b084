namespace Dalrilor.Devices.Android.OpenStf
{
    /// <summary>
    /// Performs actions on the STF service that is installed on an Android system.
    /// </summary>
    internal interface IStfClient
    {
        /// <summary>
        /// Gets a value indicating whether this <see cref="IStfClient"/> is disposed.
        /// </summary>
        bool Disposed { get; }

        /// <summary>
        /// Installs and runs the STF service on the device.
        /// </summary>
        void Install();
    }
}
