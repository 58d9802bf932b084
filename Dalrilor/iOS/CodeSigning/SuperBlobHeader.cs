namespace Dalrilor.iOS.CodeSigning
{
    /// <summary>
    /// The header of the super blob that holds an embedded code signature.
    /// </summary>
    public struct SuperBlobHeader
    {
        /// <summary>
        /// The magic number of an embedded signature, 0xfade0cc0.
        /// </summary>
        public uint Magic;

        /// <summary>
        /// The length of the super blob, its header included.
        /// </summary>
        public uint Length;

        /// <summary>
        /// The number of blobs.
        /// </summary>
        public uint Count;
    }
}
