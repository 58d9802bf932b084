/*
 * Produces and checks detached CMS signatures with the .NET SignedCms API, as an ISigner alongside
 * the Bouncy Castle signer. Sign turns MessageDigest into a digest OID, adds the chain
 * certificates, a UTC signingTime attribute and any caller attributes, and encodes the result.
 * Attribute values are built as Bouncy Castle ASN.1 types and handed to .NET as DER bytes through
 * CreateAttribute.
 */
namespace Dalrilor.Common.Crypto
{
    using Org.BouncyCastle.Asn1;
    using Org.BouncyCastle.Asn1.Cms;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Security.Cryptography;
    using System.Security.Cryptography.Pkcs;
    using System.Security.Cryptography.X509Certificates;

    using ContentInfo = System.Security.Cryptography.Pkcs.ContentInfo;

    public class DotNetSigner : ISigner
    {
        private const string Sha1 = "1.3.14.3.2.26";

        private const string Sha256 = "2.16.840.1.101.3.4.2.1";

        /// <summary>
        /// Only the type matters here; SignedCms computes the hash itself from the OID chosen in
        /// Sign.
        /// </summary>
        public HashAlgorithm MessageDigest { get; set; } = SHA1.Create();

        public byte[] Sign(X509Certificate2 signerCertificate, IEnumerable<X509Certificate2> certificateChain, DateTime signingTime, byte[] data, SignedAttribute[] attributes)
        {
            Oid oid = null;
            
            if (this.MessageDigest is SHA1)
            {
                oid = new Oid(DotNetSigner.Sha1);
            }
            else if (this.MessageDigest is SHA256)
            {
                oid = new Oid(DotNetSigner.Sha256);
            }
            else
            {
                throw new NotSupportedException("Only SHA1 and SHA256 message digests are supported");
            }

            // The true argument makes the signature detached, so the data is not embedded and
            // Verify must be given it again.
            SignedCms signedCms = new SignedCms(new ContentInfo(data), true);

            CmsSigner cmsSigner = new CmsSigner(signerCertificate);
            cmsSigner.DigestAlgorithm = oid;

            if (certificateChain != null)
            {
                // Chain certificates are added as given, including the signer's own certificate if
                // the chain contains it.
                foreach (X509Certificate2 certificate in certificateChain)
                {
                    cmsSigner.Certificates.Add(certificate);
                }
            }

            var signingTimeAttribute = this.CreateAttribute(CmsAttributes.SigningTime.Id, new Time(signingTime.ToUniversalTime()));
            cmsSigner.SignedAttributes.Add(signingTimeAttribute);

            if (attributes != null)
            {
                foreach (var attribute in attributes)
                {
                    cmsSigner.SignedAttributes.Add(this.CreateAttribute(attribute.Oid.Id, (Asn1Set)Asn1Object.FromByteArray(attribute.Value)));
                }
            }

            // silent is true, so a key that needs user interaction to unlock fails instead of
            // prompting.
            signedCms.ComputeSignature(cmsSigner, true);

            return signedCms.Encode();
        }

        public void Verify(byte[] data, byte[] signature)
        {
            SignedCms signedCms = new SignedCms(new ContentInfo(data), true);
            signedCms.Decode(signature);
            // Passing true checks the signature but not the certificate chain.
            signedCms.CheckSignature(true);
        }

        public Stream GetSignedData(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            SignedCms signedCms = new SignedCms();

            using (MemoryStream ms = new MemoryStream())
            {
                // SignedCms.Decode takes a byte array, so the whole stream is buffered in memory
                // first.
                stream.CopyTo(ms);

                var buffer = ms.ToArray();
                signedCms.Decode(buffer);
            }

            // Passing false also validates the signer certificates and their chains, so an
            // untrusted chain throws here before any content is returned.
            signedCms.CheckSignature(false);

            return new MemoryStream(signedCms.ContentInfo.Content);
        }

        private CryptographicAttributeObject CreateAttribute(string oid, Asn1Encodable content)
        {
            // The value is DER-encoded by Bouncy Castle and wrapped as a single-value attribute
            // under the same OID; signingTime, for example, holds one Time value.
            byte[] encodedContent = content.GetDerEncoded();
            return new CryptographicAttributeObject(new Oid(oid), new AsnEncodedDataCollection(new AsnEncodedData(new Oid(oid), encodedContent)));
        }
    }
}
