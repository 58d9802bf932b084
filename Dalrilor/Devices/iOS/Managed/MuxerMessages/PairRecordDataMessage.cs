namespace Dalrilor.Devices.iOS.Managed.MuxerMessages
{
    /// <summary>
    /// The reply to a <c>ReadPairRecord</c> request; <see cref="ResultMessage.Number"/> tells a failure.
    /// </summary>
    public class PairRecordDataMessage : ResultMessage
    {
        /// <summary>
        /// Gets or sets the pairing record, a property list.
        /// </summary>
        public byte[] PairRecordData { get; set; }
    }
}
