using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Dalrilor.Common.IO;

namespace Dalrilor.Common.Android
{
    /// <summary>
    /// Reads a Java keystore (JKS), such as the keystores which hold the keys that sign Android apps.
    /// </summary>
    /// <remarks>
    /// A JKS file is big-endian: a header (magic <c>0xFEEDFEED</c>, version, entry count), the
    /// entries, and a SHA-1 digest of the password, the text "Mighty Aphrodite" and all data before it.
    /// </remarks>
    public class Keystore
    {
        private const uint Magic = 0xFEEDFEED;

        private byte[] data;
        private byte[] storedDigest;

        private Keystore()
        {
        }

        /// <summary>
        /// Gets the private keys in the keystore, by alias.
        /// </summary>
        public Dictionary<string, KeyEntry> PrivateKeys { get; } = new Dictionary<string, KeyEntry>();

        /// <summary>
        /// Gets the trusted certificates in the keystore, by alias.
        /// </summary>
        public Dictionary<string, TrustedCertEntry> TrustedCertificates { get; } = new Dictionary<string, TrustedCertEntry>();

        /// <summary>
        /// Gets the password of the keystore, which also protects its keys; <see langword="null"/>
        /// when it was opened without one.
        /// </summary>
        public string Password { get; private set; }

        /// <summary>
        /// Opens a keystore file.
        /// </summary>
        /// <param name="path">The path of the keystore.</param>
        /// <param name="password">The password of the keystore, or <see langword="null"/> to read the entries without checking it.</param>
        /// <returns>The keystore.</returns>
        public static Keystore Open(string path, string password)
        {
            using (Stream stream = File.OpenRead(path))
            {
                return Open(stream, password);
            }
        }

        /// <summary>
        /// Reads a keystore from a stream.
        /// </summary>
        /// <param name="stream">The stream holding the keystore.</param>
        /// <param name="password">The password of the keystore, or <see langword="null"/> to read the entries without checking it.</param>
        /// <returns>The keystore.</returns>
        public static Keystore Open(Stream stream, string password)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            var keystore = new Keystore() { Password = password };

            using (var buffer = new MemoryStream())
            {
                stream.CopyTo(buffer);
                keystore.data = buffer.ToArray();
            }

            var reader = new BinaryReader(new MemoryStream(keystore.data));
            var header = reader.ReadStruct<KeystoreHeader>();

            if (header.Magic != Magic || (header.Version != 1 && header.Version != 2))
            {
                throw new InvalidDataException("The file is not a Java keystore.");
            }

            for (int i = 0; i < header.Count; i++)
            {
                var entryHeader = reader.ReadStruct<EntryHeader>();
                string alias = ReadUtf(reader);
                DateTime timestamp = DateTimeOffset.FromUnixTimeMilliseconds(ReadInt64(reader)).UtcDateTime;

                switch (entryHeader.Tag)
                {
                    case EntryType.KeyEntry:
                        var key = new KeyEntry(keystore) { Alias = alias, Timestamp = timestamp };
                        key.Key = reader.ReadBytes(ReadInt32(reader));
                        int chainLength = ReadInt32(reader);

                        for (int j = 0; j < chainLength; j++)
                        {
                            key.Chain.Add(ReadCertificate(reader, header.Version));
                        }

                        keystore.PrivateKeys.Add(alias, key);
                        break;

                    case EntryType.TrustedCertEntry:
                        keystore.TrustedCertificates.Add(alias, new TrustedCertEntry() { Alias = alias, Timestamp = timestamp, Certificate = ReadCertificate(reader, header.Version) });
                        break;

                    default:
                        throw new InvalidDataException($"The keystore has an entry of unknown type {entryHeader.Tag}.");
                }
            }

            int length = (int)reader.BaseStream.Position;
            keystore.storedDigest = reader.ReadBytes(20);
            Array.Resize(ref keystore.data, length);

            if (password != null && !keystore.SignaturesMatch())
            {
                throw new CryptographicException("The keystore was tampered with, or the password is incorrect.");
            }

            return keystore;
        }

        /// <summary>
        /// Checks the digest at the end of the keystore against the password.
        /// </summary>
        /// <returns>
        /// <see langword="true"/> if the password is correct and the keystore is intact.
        /// </returns>
        public bool SignaturesMatch()
        {
            if (this.Password == null)
            {
                return false;
            }

            using (var sha1 = SHA1.Create())
            {
                var password = Encoding.BigEndianUnicode.GetBytes(this.Password);
                var whitener = Encoding.UTF8.GetBytes("Mighty Aphrodite");
                var digest = sha1.ComputeHash(password.Concat(whitener).Concat(this.data).ToArray());
                return digest.SequenceEqual(this.storedDigest);
            }
        }

        private static X509Certificate2 ReadCertificate(BinaryReader reader, int version)
        {
            if (version == 2)
            {
                // The certificate type, always X.509.
                ReadUtf(reader);
            }

            return new X509Certificate2(reader.ReadBytes(ReadInt32(reader)));
        }

        private static string ReadUtf(BinaryReader reader)
        {
            int length = (reader.ReadByte() << 8) | reader.ReadByte();
            return Encoding.UTF8.GetString(reader.ReadBytes(length));
        }

        private static int ReadInt32(BinaryReader reader)
        {
            return (int)ReadInt64(reader, 4);
        }

        private static long ReadInt64(BinaryReader reader, int size = 8)
        {
            long value = 0;

            for (int i = 0; i < size; i++)
            {
                value = (value << 8) | reader.ReadByte();
            }

            return size == 4 ? (int)value : value;
        }
    }
}
