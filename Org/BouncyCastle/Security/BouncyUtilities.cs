using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Org.BouncyCastle.Security
{
    /// <summary>
    /// Bouncy-castle related utilities.
    /// </summary>
    public static class BouncyUtilities
    {
        /// <summary>
        /// Adds a private RSA key to an existing certificate.
        /// </summary>
        /// <param name="certificate">The certificate.</param>
        /// <param name="key">The key to add.</param>
        /// <returns>The new certificate.</returns>
        /// <remarks>
        /// <para>
        /// This method accepts BouncyCastle keys because that's the library that Dalrilor mostly
        /// uses, and that library lets us extract both the public and private keys in memory.
        /// </para>
        /// <para>
        /// The private key is not usable with SignedCms for certificates stored on disk on OSX.
        /// In that case, we need to serialize the key to a pfx file before we can use it.
        /// </para>
        /// </remarks>
        public static X509Certificate2 AddPrivateKey(
            X509Certificate2 certificate,
            RsaPrivateCrtKeyParameters key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            // On macOS and Windows the key goes through a PKCS#12 round trip; every other platform
            // takes the in-memory RSA.ImportParameters path below.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)
             || RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // The managed OpenSSL implementation doesn't work with certificates
                // on disk. We have to use Bouncy-castle here.
                return AddPrivateKeySlow(certificate, key);
            }

            var rsa = RSA.Create();

            // BouncyCastle and .NET name the CRT fields differently: Exponent is the private
            // exponent D, PublicExponent becomes Exponent, and QInv becomes InverseQ.
            rsa.ImportParameters(new RSAParameters()
            {
                D = key.Exponent.ToByteArrayUnsigned(),
                DP = key.DP.ToByteArrayUnsigned(),
                DQ = key.DQ.ToByteArrayUnsigned(),
                Exponent = key.PublicExponent.ToByteArrayUnsigned(),
                InverseQ = key.QInv.ToByteArrayUnsigned(),
                Modulus = key.Modulus.ToByteArrayUnsigned(),
                P = key.P.ToByteArrayUnsigned(),
                Q = key.Q.ToByteArrayUnsigned(),
            });

            // CopyWithPrivateKey returns a new certificate, and the certificate passed in stays
            // without a private key.
            return certificate.CopyWithPrivateKey(rsa);
        }

        /// <summary>
        /// Creates an asymmetric cipher key pair from RSA parameters (as provided by e.g.
        /// DotNetUtilities.ToRSAParameters).
        /// </summary>
        /// <param name="rp">The RSA parameters.</param>
        /// <returns>The asymmetric cipher key pair.</returns>
        public static AsymmetricCipherKeyPair GetRsaKeyPair(RSAParameters rp)
        {
            // The sign argument 1 reads each byte array as an unsigned big-endian magnitude, so a
            // leading byte with its high bit set is not taken as negative.
            BigInteger modulus = new BigInteger(1, rp.Modulus);
            BigInteger pubExp = new BigInteger(1, rp.Exponent);

            // false marks this half as the public key; the private half below repeats the modulus
            // and public exponent.
            RsaKeyParameters pub = new RsaKeyParameters(false, modulus, pubExp);

            RsaPrivateCrtKeyParameters priv = new RsaPrivateCrtKeyParameters(
                modulus, pubExp, new BigInteger(1, rp.D), new BigInteger(1, rp.P), new BigInteger(1, rp.Q),
                new BigInteger(1, rp.DP), new BigInteger(1, rp.DQ), new BigInteger(1, rp.InverseQ));

            return new AsymmetricCipherKeyPair(pub, priv);
        }

        /// <summary>
        /// Adds a private RSA key to an existing certificate. This method uses Bouncy Castle
        /// to extract the public and private key from the certificate (on disk), which
        /// guarantees that the certificate will work cross-platform.
        /// </summary>
        /// <param name="certificate">The certificate.</param>
        /// <param name="key">The key to add.</param>
        /// <returns>The new certificate.</returns>
        private static X509Certificate2 AddPrivateKeySlow(
            X509Certificate2 certificate,
            RsaPrivateCrtKeyParameters key)
        {
            // The certificate and the key are stored under the same alias "cert". This pairs the
            // key entry with its certificate, and the chain is only that one certificate.
            var bouncyCertificate = DotNetUtilities.FromX509Certificate(certificate);
            var store = new Pkcs12Store();
            var cEntry = new X509CertificateEntry(bouncyCertificate);
            store.SetCertificateEntry("cert", cEntry);
            store.SetKeyEntry("cert", new AsymmetricKeyEntry(key), new[] { cEntry });

            using (var ms = new MemoryStream())
            {
                // The store is saved with an empty password. The same empty string has to be
                // passed when loading the bytes below, or the import fails.
                store.Save(ms, string.Empty.ToCharArray(), new SecureRandom());
                ms.Position = 0;

                // Create an X509 certificate with elements marked explicitly so that
                // .NET actually uses logic to shortcut to loading the private key,
                // see https://github.com/dotnet/corefx/blob/e47280bf3c7e21cfdd1f76b62c6326c78059c959/src/System.Security.Cryptography.X509Certificates/src/System/Security/Cryptography/X509Certificates/X509Certificate.cs#L351-L359
                var cert = new X509Certificate2(
                    ms.ToArray(), string.Empty,
                    X509KeyStorageFlags.UserKeySet | X509KeyStorageFlags.Exportable);

                // See https://github.com/dotnet/corefx/issues/20734
                cert.GetRSAPrivateKey();
                return cert;
            }
        }
    }
}
