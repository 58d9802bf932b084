// Stand-in for DamienG.Security.Cryptography's Crc32: a CRC-32 HashAlgorithm and a CRC-32 update
// over any reflected polynomial.
namespace DamienG.Security.Cryptography
{
    using System;
    using System.Collections.Concurrent;
    using System.Security.Cryptography;

    /// <summary>
    /// CRC-32 (reflected, polynomial 0xEDB88320 by default, register preset to all ones and
    /// inverted at the end, as in zip). The hash is the 4-byte CRC, most significant byte first.
    /// </summary>
    public class Crc32 : HashAlgorithm
    {
        /// <summary>
        /// The reflected polynomial of zip and PNG.
        /// </summary>
        public const uint DefaultPolynomial = 0xEDB88320;

        /// <summary>
        /// The register value a computation starts from.
        /// </summary>
        public const uint DefaultSeed = 0xFFFFFFFF;

        private static readonly ConcurrentDictionary<uint, uint[]> Tables = new ConcurrentDictionary<uint, uint[]>();

        private uint register;

        /// <summary>
        /// Initializes a new instance of the <see cref="Crc32"/> class.
        /// </summary>
        public Crc32()
        {
            this.HashSizeValue = 32;
            this.Initialize();
        }

        /// <summary>
        /// Runs the CRC register <paramref name="seed"/> over <paramref name="size"/> bytes of
        /// <paramref name="buffer"/> from <paramref name="start"/>, and returns the inverted
        /// register. To go on with the next block, pass the inverse of the result as the seed.
        /// </summary>
        public static uint Compute(uint polynomial, uint seed, byte[] buffer, int start, int size)
        {
            uint[] table = Tables.GetOrAdd(polynomial, CreateTable);
            return ~Update(table, seed, buffer, start, size);
        }

        /// <inheritdoc/>
        public override void Initialize()
        {
            this.register = DefaultSeed;
        }

        /// <inheritdoc/>
        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            this.register = Update(Tables.GetOrAdd(DefaultPolynomial, CreateTable), this.register, array, ibStart, cbSize);
        }

        /// <inheritdoc/>
        protected override byte[] HashFinal()
        {
            uint crc = ~this.register;
            return new byte[] { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc };
        }

        private static uint Update(uint[] table, uint register, byte[] buffer, int start, int size)
        {
            for (int i = start; i < start + size; i++)
            {
                register = (register >> 8) ^ table[(register ^ buffer[i]) & 0xFF];
            }

            return register;
        }

        private static uint[] CreateTable(uint polynomial)
        {
            var table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint entry = i;
                for (int bit = 0; bit < 8; bit++)
                {
                    entry = (entry & 1) != 0 ? (entry >> 1) ^ polynomial : entry >> 1;
                }

                table[i] = entry;
            }

            return table;
        }
    }
}
