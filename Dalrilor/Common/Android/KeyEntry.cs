/*
 * Holds one entry of a Keystore: its alias, timestamp, certificate chain and stored key bytes.
 * GetCertificateWithKey decrypts the key, imports it as a PKCS#8 RSA private key, and joins it to
 * the first certificate in the chain.
 */
using System;
using System.Collections.ObjectModel;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Dalrilor.Common.Android
{
    public partial class KeyEntry
    {
        private const int SaltLength = 20;

        private const int DigestLength = 20;

        /// <summary>
        /// A null keystore throws. The chain starts empty, and callers fill it.
        /// </summary>
        public KeyEntry(Keystore keystore)
        {
            if (keystore == null)
            {
                throw new ArgumentNullException(nameof(keystore));
            }

            this.Keystore = keystore;

            this.Chain = new Collection<X509Certificate2>();
        }

        public Keystore Keystore { get; protected set; }

        public string Alias { get; set; }

        public DateTime Timestamp { get; set; }

        public Collection<X509Certificate2> Chain { get; protected set; }

        public byte[] Key { get; set; }

        /// <summary>
        /// Chain must hold at least one certificate, or the index access throws. The returned
        /// certificate is a new copy that carries the private key.
        /// </summary>
        public X509Certificate2 GetCertificateWithKey()
        {
            byte[] key = this.DecryptKey();

            var rsa = RSA.Create();

            rsa.ImportPkcs8PrivateKey(key, out int bytes);

            return this.Chain[0].CopyWithPrivateKey(rsa);
        }
    }
}
