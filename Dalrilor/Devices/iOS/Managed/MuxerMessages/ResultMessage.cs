namespace Dalrilor.Devices.iOS.Managed.MuxerMessages
{
    /// <summary>
    /// The reply of usbmuxd to a request.
    /// </summary>
    public class ResultMessage : Message
    {
        /// <summary>
        /// Gets or sets the result of the request.
        /// </summary>
        public MuxerError Number { get; set; }
    }
}
