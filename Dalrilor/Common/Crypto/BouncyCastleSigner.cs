/*
 * Produces and checks detached CMS (PKCS #7) signatures with Bouncy Castle, while taking .NET
 * certificates at the public surface. The public Sign converts the signer certificate, its RSA
 * private key and the chain to Bouncy Castle types. The private Sign then builds the signed
 * attributes, the certificate store and the signer entry, and generates the DER encoding.
 * MessageDigest sets both the hash in the messageDigest attribute and, through SignatureDigest,
 * the digest algorithm named for the signer. Verify checks a detached signature against the
 * supplied data, and GetSignedData pulls out content embedded in a signature.
 */
namespace Dalrilor.Common.Crypto
{
    using Org.BouncyCastle.Asn1;
    using Org.BouncyCastle.Asn1.Cms;
    using Org.BouncyCastle.Asn1.Pkcs;
    using Org.BouncyCastle.Cms;
    using Org.BouncyCastle.Crypto;
    using Org.BouncyCastle.Security;
    using Org.BouncyCastle.X509;
    using Org.BouncyCastle.X509.Store;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;

    using BCX509Certificate = Org.BouncyCastle.X509.X509Certificate;
    using CmsAttributesTable = Org.BouncyCastle.Asn1.Cms.AttributeTable;
    using CmsAttribute = Org.BouncyCastle.Asn1.Cms.Attribute;
    using SignedData = Org.BouncyCastle.Asn1.Cms.SignedData;

    public class BouncyCastleSigner : ISigner
    {
        public HashAlgorithm MessageDigest { get; set; } = SHA1.Create();

        public string SignatureAlgorithm { get; set; } = CmsSignedGenerator.EncryptionRsa;

        /// <summary>
        /// Maps the type of MessageDigest to a Bouncy Castle digest OID; any hash other than SHA-1
        /// or SHA-256 makes Sign fail with NotSupportedException when the signer is added.
        /// </summary>
        public string SignatureDigest
        {
            get
            {
                if (this.MessageDigest is SHA256)
                {
                    return CmsSignedGenerator.DigestSha256;
                }
                else if (this.MessageDigest is SHA1)
                {
                    return CmsSignedGenerator.DigestSha1;
                }
                else
                {
                    throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// When false, no signed attributes are written, so signingTime, content type, message
        /// digest and caller attributes are all left out.
        /// </summary>
        public bool IncludeAttributes { get; set; } = true;

        public byte[] Sign(X509Certificate2 signerCertificate, IEnumerable<X509Certificate2> certificateChain, DateTime signingTime, byte[] data, SignedAttribute[] attributes = null)
        {
            if (signerCertificate == null)
            {
                throw new ArgumentNullException(nameof(signerCertificate));
            }

            // The signer certificate is removed from the chain because the private Sign adds it to
            // the certificate collection itself; a null chain becomes an empty list.
            var certificates = certificateChain == null ? new List<BCX509Certificate>() : certificateChain.Where(element => !object.Equals(element, signerCertificate)).Select(element => DotNetUtilities.FromX509Certificate(element)).ToList();

            BCX509Certificate bcCertificate = DotNetUtilities.FromX509Certificate(signerCertificate);
            AsymmetricKeyParameter privateKey = null;
            // GetRSAPrivateKey needs an RSA certificate with an associated private key, and
            // ExportParameters(true) needs that key to be exportable; the conversion runs inside
            // the using block while the key is still open.
            using (RSA key = signerCertificate.GetRSAPrivateKey())
            {
                privateKey = TransformRSAPrivateKey(key);
            }

            return this.Sign(bcCertificate, privateKey, certificates, signingTime, data, attributes);
        }

        public void Verify(byte[] data, byte[] signature)
        {
            try
            {
                // The data is passed in separately because the signature is detached; any parse or
                // verification error is rethrown as CryptographicException, with the original as
                // the inner exception.
                CmsSignedData signedCms = new CmsSignedData(new CmsProcessableByteArray(data), signature);
                signedCms.CheckSignature(true);
            }
            catch (Exception ex)
            {
                throw new CryptographicException("The signature was invalid", ex);
            }
        }

        public Stream GetSignedData(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            CmsSignedData signedCms = new CmsSignedData(stream);
            // Reads the raw SignedData structure so the encapsulated content octets can be taken
            // out directly.
            SignedData signedData = SignedData.GetInstance(signedCms.ContentInfo.Content);

            // Expects the content to be embedded in the signature; the content is returned without
            // the signature being checked.
            Asn1OctetString octetString = (DerOctetString)signedData.EncapContentInfo.Content;
            
            byte[] content = octetString.GetOctets();
            return new MemoryStream(content) { Position = 0 };
        }

        private static AsymmetricKeyParameter TransformRSAPrivateKey(RSA privateKey)
        {
            return DotNetUtilities.GetRsaKeyPair(privateKey.ExportParameters(true)).Private;
        }

        private byte[] Sign(BCX509Certificate signerCertificate, AsymmetricKeyParameter signerPrivateKey, IEnumerable<BCX509Certificate> additionalCertificates, DateTime signingTime, byte[] data, SignedAttribute[] attributes)
        {
            CmsSignedDataGenerator cmsGenerator = new CmsSignedDataGenerator();
            CmsProcessable content = new CmsProcessableByteArray(data);

            // Cat the supplied additional certificates with the signer's certificate
            Collection<BCX509Certificate> certColl = new Collection<BCX509Certificate>();
            if (additionalCertificates != null)
            {
                foreach (var cert in additionalCertificates)
                {
                    certColl.Add(cert);
                }
            }

            // Adds the signer certificate unless the caller already listed it among the additional
            // certificates, so it appears in the store only once.
            if (additionalCertificates == null || !additionalCertificates.Contains(signerCertificate))
            {
                certColl.Add(signerCertificate);
            }

            // Wraps the collection in a Bouncy Castle store so the generator can embed every
            // certificate in the output.
            IX509Store x509CertsAndCRLs = X509StoreFactory.Create(
                "Certificate/Collection",
                new X509CollectionStoreParameters(certColl));

            // Generate attributes for the certificate
            CmsAttribute signingTimeAttribute = new CmsAttribute(
                CmsAttributes.SigningTime, new DerSet(new Time(signingTime.ToUniversalTime())));

            // Declares the signed content as plain data, matching CmsSignedGenerator.Data passed
            // to Generate below.
            CmsAttribute contentTypeAttribute = new CmsAttribute(
                CmsAttributes.ContentType, new DerSet(PkcsObjectIdentifiers.Data));

            // Checked before hashing, so a null digest fails here with InvalidOperationException
            // rather than with NotSupportedException from SignatureDigest.
            if (MessageDigest == null)
            {
                throw new InvalidOperationException("You must specify a message digest algorithm first.");
            }

            // The hash is computed even when IncludeAttributes is false, but only the
            // messageDigest attribute uses it.
            byte[] resultDigest = MessageDigest.ComputeHash(data);

            CmsAttributeTableGenerator unsignedAttributeTableGenerator = null;
            CmsAttributeTableGenerator signedAttributeTableGenerator = null;

            if (this.IncludeAttributes)
            {
                CmsAttribute messageDigestAttribute = new CmsAttribute(
                    CmsAttributes.MessageDigest, new DerSet(new DerOctetString(resultDigest)));

                List<Asn1Encodable> signedAttributes = new List<Asn1Encodable>
                {
                    signingTimeAttribute,
                    contentTypeAttribute,
                    messageDigestAttribute
                };

                if (attributes != null)
                {
                    foreach (SignedAttribute attribute in attributes)
                    {
                        // Each caller Value must DER-decode to an ASN.1 SET; anything else makes
                        // the cast throw InvalidCastException.
                        signedAttributes.Add(new CmsAttribute(attribute.Oid, (Asn1Set)Asn1Object.FromByteArray(attribute.Value)));
                    }
                }

                signedAttributeTableGenerator = new SimpleAttributeTableGenerator(new CmsAttributesTable(new Asn1EncodableVector(
                    signedAttributes.ToArray())));
            }
            else
            {
                // Both generators are null on this path, so AddSigner receives no signed or
                // unsigned attribute tables.
                signedAttributeTableGenerator = unsignedAttributeTableGenerator;
            }

            // Add the crypto message with the created attributes to the generator.
            cmsGenerator.AddSigner(
                signerPrivateKey,
                signerCertificate,
                this.SignatureAlgorithm,
                this.SignatureDigest,
                signedAttributeTableGenerator,
                unsignedAttributeTableGenerator);

            // Add lists of certificates and CRLs
            cmsGenerator.AddCertificates(x509CertsAndCRLs);

            // Passing false for encapsulate leaves the data out of the output, which makes the
            // signature detached, so Verify needs the original bytes.
            CmsSignedData signedData = cmsGenerator.Generate(CmsSignedGenerator.Data, content, false);
            // Returns the DER encoding of the whole ContentInfo, including the embedded
            // certificates.
            return signedData.ContentInfo.GetDerEncoded();
        }
    }

    /// <summary>
    /// Signer that writes no signed attributes: only the signature over the data and the
    /// certificates.
    /// </summary>
    public class BouncyCastleSigner2 : BouncyCastleSigner
    {
        public BouncyCastleSigner2() : base()
        {
            base.IncludeAttributes = false;
        }
    }
}
