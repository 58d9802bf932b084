namespace Dalrilor.iOS.Instruments.Channels
{
    /// <summary>
    /// Represents a request for a specific channel.
    /// </summary>
    public class ChannelRequest
    {
        /// <summary>
        /// Gets or sets the code of the channel.
        /// </summary>
        public int ChannelCode { get; set; }
        /// <summary>
        /// Not set by the constructor, so it can be null.
        /// </summary>
        public string ChannelIdentifier { get; set; }
    }
}
