using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Asn1.Pkcs;

namespace Dalrilor.Common.Android
{
    /// <content>
    /// Decrypts a key protected with the JKS key protection: the encrypted data is a salt, the key
    /// XOR-ed with a stream of chained SHA-1 digests of the password, and a SHA-1 check digest.
    /// </content>
    public partial class KeyEntry
    {
        /// <summary>
        /// Decrypts <see cref="Key"/> with the password of the keystore.
        /// </summary>
        /// <returns>
        /// The private key, as PKCS#8 data.
        /// </returns>
        public byte[] DecryptKey()
        {
            if (this.Keystore.Password == null)
            {
                throw new InvalidOperationException("The keystore was opened without a password, so its keys cannot be decrypted.");
            }

            byte[] encrypted = EncryptedPrivateKeyInfo.GetInstance(Org.BouncyCastle.Asn1.Asn1Object.FromByteArray(this.Key)).GetEncryptedData();
            byte[] password = Encoding.BigEndianUnicode.GetBytes(this.Keystore.Password);
            byte[] salt = encrypted.Take(SaltLength).ToArray();
            byte[] key = encrypted.Skip(SaltLength).Take(encrypted.Length - SaltLength - DigestLength).ToArray();
            byte[] check = encrypted.Skip(encrypted.Length - DigestLength).ToArray();

            using (var sha1 = SHA1.Create())
            {
                byte[] digest = salt;

                for (int i = 0; i < key.Length; i++)
                {
                    if (i % DigestLength == 0)
                    {
                        digest = sha1.ComputeHash(password.Concat(digest).ToArray());
                    }

                    key[i] ^= digest[i % DigestLength];
                }

                if (!sha1.ComputeHash(password.Concat(key).ToArray()).SequenceEqual(check))
                {
                    throw new CryptographicException($"The password of the key '{this.Alias}' is incorrect.");
                }
            }

            return key;
        }
    }
}
