namespace Dalrilor.Devices.iOS.Managed.MuxerMessages
{
    /// <summary>
    /// The encoding of a property list message.
    /// </summary>
    public enum PListFormat
    {
        /// <summary>
        /// An XML property list.
        /// </summary>
        Xml,

        /// <summary>
        /// A binary property list.
        /// </summary>
        Binary,
    }
}
