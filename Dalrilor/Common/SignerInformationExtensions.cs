using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509;
using System;

namespace Dalrilor.Common
{
    /// <summary>
    /// Provides extension methods for definitions in <see cref="Cms"/> namespace
    /// of the Bouncy Castle crytopgraphy library.
    /// </summary>
    public static class SignerInformationExtensions
    {
        /// <summary>
        /// Verifies the SignerInformation.
        /// </summary>
        /// <param name="signerInformation">The signerInformation that have to be verified.</param>
        /// <param name="certificate">Certificate, that have to be used for verification.</param>
        /// <param name="verifySignatureOnly">Whether to verify only signature ignoring certificate validity check.</param>
        /// <returns>Whether valid signature.</returns>
        public static bool Verify(this SignerInformation signerInformation, X509Certificate certificate, bool verifySignatureOnly)
        {
            if (signerInformation == null)
            {
                throw new ArgumentNullException(nameof(signerInformation));
            }

            if (certificate == null)
            {
                throw new ArgumentNullException(nameof(certificate));
            }

            // This branch uses only the public key. The X509Certificate overload below also checks
            // the certificate's validity period.
            if (verifySignatureOnly)
            {
                return signerInformation.Verify(certificate.GetPublicKey());
            }

            return signerInformation.Verify(certificate);
        }
    }
}
