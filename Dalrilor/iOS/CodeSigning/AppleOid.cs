using Org.BouncyCastle.Asn1;

namespace Dalrilor.iOS.CodeSigning
{
    /// <summary>
    /// Object identifiers of Apple's attributes in the CMS signature of code.
    /// </summary>
    internal static class AppleOid
    {
        /// <summary>
        /// The signed attribute that lists the hashes of the code directories as a property list.
        /// </summary>
        public static readonly DerObjectIdentifier CodeDirectory2Signature = new DerObjectIdentifier("1.2.840.113635.100.9.1");
    }
}
