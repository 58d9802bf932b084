namespace Dalrilor.iOS.CodeSigning
{
    /// <summary>
    /// A code directory of an embedded signature: the hashes of the special slots and of the code
    /// pages, plus the identifier and the team of the signed code.
    /// </summary>
    public interface ICodeDirectory
    {
        /// <summary>
        /// Gets the fixed fields of the directory.
        /// </summary>
        CodeDirectoryHeader Header { get; }

        /// <summary>
        /// Gets the identifier of the signed code.
        /// </summary>
        string AppIdentifier { get; }

        /// <summary>
        /// Gets or sets the team identifier, or <c>null</c>.
        /// </summary>
        string TeamIdentifier { get; set; }

        /// <summary>
        /// Gets the number of code page hashes.
        /// </summary>
        int ApplicationSlotCount { get; }

        /// <summary>
        /// Gets the hash of a special slot.
        /// </summary>
        /// <param name="slot">
        /// The special slot.
        /// </param>
        /// <returns>
        /// The hash; all zeros when the slot is empty.
        /// </returns>
        byte[] ExtractHash(CodeSlotNumber slot);

        /// <summary>
        /// Gets the hash of a code page.
        /// </summary>
        /// <param name="index">
        /// The index of the page.
        /// </param>
        /// <returns>
        /// The hash.
        /// </returns>
        byte[] ExtractApplicationHash(int index);

        /// <summary>
        /// Calculates the hash of what a special slot stands for and stores it in that slot.
        /// </summary>
        /// <param name="slot">
        /// The special slot.
        /// </param>
        void WriteHash(CodeSlotNumber slot);

        /// <summary>
        /// Zeroes the hash of a special slot.
        /// </summary>
        /// <param name="slot">
        /// The special slot.
        /// </param>
        void ClearSlot(CodeSlotNumber slot);

        /// <summary>
        /// Calculates the hashes of the code pages up to the code limit.
        /// </summary>
        void WriteApplicationHashes();

        /// <summary>
        /// Writes the directory back into the signature it came from.
        /// </summary>
        void Save();
    }
}
