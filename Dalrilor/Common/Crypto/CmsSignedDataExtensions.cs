/*
 * Helpers over Bouncy Castle CmsSignedData for reading signers and certificates and for checking
 * signatures. CheckSignature pairs each signer with the embedded certificates that match its
 * SignerID, and throws CryptographicException unless every pairing verifies. GetSignerCertificates
 * relies on the X509StoreExtensions lookup, so each signer may match at most one certificate.
 */
namespace Dalrilor.Common.Crypto
{
    using Org.BouncyCastle.Cms;
    using Org.BouncyCastle.X509.Store;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Security.Cryptography;
    using BCX509Certificate = Org.BouncyCastle.X509.X509Certificate;

    public static class CmsSignedDataExtensions
    {
        public static void CheckSignature(this CmsSignedData signedCms, bool verifySignatureOnly)
        {
            if (signedCms == null)
            {
                throw new ArgumentNullException(nameof(signedCms));
            }

            IX509Store x509Certificates = signedCms.GetCertificates("Collection");

            Collection<SignerInformation> signers = GetSigners(signedCms);

            // A signature with no signers counts as invalid rather than as trivially valid.
            if (signers.Count == 0)
            {
                throw new CryptographicException("Signature verification failed");
            }

            foreach (SignerInformation signer in signers)
            {
                bool verified = false;

                // Every certificate that matches the SignerID must verify, so one failing match
                // fails the whole check even if another match would pass.
                foreach (BCX509Certificate cert in x509Certificates.GetMatches(signer.SignerID))
                {
                    // verifySignatureOnly is passed unchanged to the per-signer Verify call.
                    if (!signer.Verify(cert, verifySignatureOnly))
                    {
                        throw new CryptographicException("Signature verification failed");
                    }

                    verified = true;
                }

                // A signer with no matching certificate in the embedded store also fails, so each
                // signer's certificate must be included.
                if (!verified)
                {
                    throw new CryptographicException("Signature verification failed");
                }
            }
        }

        public static IX509Store GetCertificates(this CmsSignedData signedCms)
        {
            if (signedCms == null)
            {
                throw new ArgumentNullException(nameof(signedCms));
            }

            return signedCms.GetCertificates("Collection");
        }

        public static Collection<SignerInformation> GetSigners(this CmsSignedData signedCms)
        {
            if (signedCms == null)
            {
                throw new ArgumentNullException(nameof(signedCms));
            }

            Collection<SignerInformation> signers = new Collection<SignerInformation>();
            // Copies the signers into a Collection so callers get a count and indexing.
            foreach (SignerInformation information in signedCms.GetSignerInfos().GetSigners())
            {
                signers.Add(information);
            }
            return signers;
        }

        public static List<BCX509Certificate> GetSignerCertificates(this CmsSignedData signedCms)
        {
            if (signedCms == null)
            {
                throw new ArgumentNullException(nameof(signedCms));
            }

            IX509Store x509Certificates = signedCms.GetCertificates();
            Collection<SignerInformation> signers = signedCms.GetSigners();

            // Yields one entry per signer, in signer order; an entry is null when no certificate
            // matches, and CryptographicException is thrown when more than one does.
            return signers.Select(s => x509Certificates.GetCertificate(s.SignerID)).ToList();
        }
    }
}
