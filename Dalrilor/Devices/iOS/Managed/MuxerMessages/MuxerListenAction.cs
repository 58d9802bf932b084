namespace Dalrilor.Devices.iOS.Managed.MuxerMessages
{
    /// <summary>
    /// What a device notification handler wants the listen loop to do next.
    /// </summary>
    public enum MuxerListenAction
    {
        /// <summary>
        /// Keep listening.
        /// </summary>
        ContinueListening,

        /// <summary>
        /// Stop listening.
        /// </summary>
        StopListening,
    }
}
