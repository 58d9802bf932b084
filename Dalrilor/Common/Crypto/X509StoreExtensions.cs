/*
 * Certificate lookups on a Bouncy Castle IX509Store that expect exactly one match. The SignerID
 * lookup and the issuer lookup each build an X509CertStoreSelector and go through the selector
 * overload. That overload returns null when nothing matches and throws CryptographicException when
 * several certificates match.
 */
namespace Dalrilor.Common.Crypto
{
    using Org.BouncyCastle.Cms;
    using Org.BouncyCastle.X509;
    using Org.BouncyCastle.X509.Store;
    using System;
    using System.Linq;
    using System.Security.Cryptography;

    public static class X509StoreExtensions
    {
        public static X509Certificate GetCertificate(this IX509Store store, SignerID signer)
        {
            if (store == null)
            {
                throw new ArgumentNullException(nameof(store));
            }

            if (signer == null)
            {
                throw new ArgumentNullException(nameof(signer));
            }

            X509CertStoreSelector selector = new X509CertStoreSelector();

            // Only the serial number is used when present, not the issuer, so two certificates
            // with the same serial from different issuers both match and the lookup throws.
            if (signer.SerialNumber != null)
            {
                selector.SerialNumber = signer.SerialNumber;
            }
            else if (signer.Subject != null)
            {
                selector.Subject = signer.Subject;
            }

            // With neither serial nor subject set, the selector has no criteria and matches every
            // certificate, so a store with one certificate returns it and a store with two throws.
            return store.GetCertificate(selector);
        }

        public static X509Certificate GetIssuerCertificate(this IX509Store store, X509Certificate certificate)
        {
            if (store == null)
            {
                throw new ArgumentNullException(nameof(store));
            }

            if (certificate == null)
            {
                throw new ArgumentNullException(nameof(certificate));
            }

            var selector = new X509CertStoreSelector();
            // A self-signed certificate has an issuer equal to its subject, so it is returned as
            // its own issuer when it is in the store.
            selector.Subject = certificate.IssuerDN;

            return store.GetCertificate(selector);
        }

        public static X509Certificate GetCertificate(this IX509Store store, X509CertStoreSelector selector)
        {
            if (store == null)
            {
                throw new ArgumentNullException(nameof(store));
            }

            if (selector == null)
            {
                throw new ArgumentNullException(nameof(selector));
            }

            // OfType drops any matches that are not certificates, such as CRLs, before counting.
            var certs = store.GetMatches(selector).OfType<X509Certificate>().ToArray();

            if (certs.Length == 0)
            {
                return null;
            }

            // Several matches are treated as an error rather than a choice, so callers never
            // receive an arbitrary certificate.
            if (certs.Length > 1)
            {
                throw new CryptographicException("More than one certificate matched the SignerID");
            }

            return certs[0];
        }
    }
}
