namespace Dalrilor.Common.Crypto
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// Creates and reads CMS (PKCS #7) signed data; implemented on BouncyCastle
    /// (<see cref="BouncyCastleSigner"/>) and on .NET (<see cref="DotNetSigner"/>).
    /// </summary>
    public interface ISigner
    {
        /// <summary>
        /// Gets or sets the digest algorithm used when signing.
        /// </summary>
        HashAlgorithm MessageDigest { get; set; }

        /// <summary>
        /// Signs data, and returns the encoded CMS signed data.
        /// </summary>
        /// <param name="signerCertificate">The signing certificate, with its private key.</param>
        /// <param name="certificateChain">Further certificates to include, or <c>null</c>.</param>
        /// <param name="signingTime">The signing time to put in the signed attributes.</param>
        /// <param name="data">The data to sign.</param>
        /// <param name="attributes">Additional signed attributes, or <c>null</c>.</param>
        /// <returns>The encoded CMS signed data.</returns>
        byte[] Sign(X509Certificate2 signerCertificate, IEnumerable<X509Certificate2> certificateChain, DateTime signingTime, byte[] data, SignedAttribute[] attributes);

        /// <summary>
        /// Verifies a detached signature over data; throws a <see cref="CryptographicException"/>
        /// when it does not hold.
        /// </summary>
        /// <param name="data">The signed data.</param>
        /// <param name="signature">The encoded CMS signed data.</param>
        void Verify(byte[] data, byte[] signature);

        /// <summary>
        /// Reads encoded CMS signed data, and returns the content that was signed.
        /// </summary>
        /// <param name="stream">The encoded CMS signed data.</param>
        /// <returns>A stream on the signed content.</returns>
        Stream GetSignedData(Stream stream);
    }
}
