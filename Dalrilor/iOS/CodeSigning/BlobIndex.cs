namespace Dalrilor.iOS.CodeSigning
{
    /// <summary>
    /// An index entry of a super blob: the slot of a blob and its offset in the super blob.
    /// </summary>
    public struct BlobIndex
    {
        /// <summary>
        /// The slot of the blob.
        /// </summary>
        public CodeSlotNumber Type;

        /// <summary>
        /// The offset of the blob, from the start of the super blob.
        /// </summary>
        public uint Offset;
    }
}
