namespace Dalrilor.Common.Android
{
    internal enum EntryType
    {
        /// <summary>
        /// The entry contains a key pair.
        /// </summary>
        KeyEntry = 0x1,

        /// <summary>
        /// The entry contains a certificate.
        /// </summary>
        TrustedCertEntry = 0x2,
    }
}
