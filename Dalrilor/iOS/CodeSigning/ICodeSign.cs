using System.Security.Cryptography.X509Certificates;

namespace Dalrilor.iOS.CodeSigning
{
    /// <summary>
    /// Gives code requirements access to the signature they are evaluated or fixed against.
    /// </summary>
    public interface ICodeSign
    {
        /// <summary>
        /// Gets a certificate of the signer's chain: 0 is the leaf (the signer), 1 its issuer, and
        /// so on; negative values count from the anchor, so -1 is the root.
        /// </summary>
        /// <param name="index">
        /// The index of the certificate in the chain.
        /// </param>
        /// <returns>
        /// The certificate, or <c>null</c> if the signature has no such certificate.
        /// </returns>
        X509Certificate2 GetSignerCertificate(int index);
    }
}
