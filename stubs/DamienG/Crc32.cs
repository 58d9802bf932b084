// Stand-in for the Crc32 class of DamienG.Security.Cryptography (a CRC-32 HashAlgorithm shipped as
// source, not as a package). Written from the project's callers: the zip writer's running CRC
// (Compute with a seed) and ComputeHash on a stream.
using System;
using System.Security.Cryptography;

namespace DamienG.Security.Cryptography
{
    /// <summary>
    /// CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320) as a <see cref="HashAlgorithm"/>; the
    /// hash is the 4-byte CRC, most significant byte first.
    /// </summary>
    public class Crc32 : HashAlgorithm
    {
        /// <summary>
        /// The reflected IEEE 802.3 polynomial.
        /// </summary>
        public const uint DefaultPolynomial = 0xEDB88320;

        /// <summary>
        /// The initial value of the running CRC.
        /// </summary>
        public const uint DefaultSeed = 0xFFFFFFFF;

        private static uint[] defaultTable;
        private uint hash;

        /// <summary>
        /// Initializes a new instance of the <see cref="Crc32"/> class.
        /// </summary>
        public Crc32()
        {
            this.HashSizeValue = 32;
            this.Initialize();
        }

        /// <summary>
        /// Continues a CRC over a part of a buffer. <paramref name="seed"/> is the running
        /// (not inverted) register, and the result is inverted; so for a CRC over several calls,
        /// start with <see cref="DefaultSeed"/> and pass the inverse of each result as the next seed.
        /// </summary>
        /// <param name="polynomial">The reflected polynomial.</param>
        /// <param name="seed">The running register.</param>
        /// <param name="buffer">The data.</param>
        /// <param name="start">The offset of the first byte in <paramref name="buffer"/>.</param>
        /// <param name="size">The number of bytes.</param>
        /// <returns>The inverted register after the data.</returns>
        public static uint Compute(uint polynomial, uint seed, byte[] buffer, int start, int size)
        {
            var table = polynomial == DefaultPolynomial ? GetDefaultTable() : BuildTable(polynomial);
            return ~Update(table, seed, buffer, start, size);
        }

        /// <inheritdoc/>
        public override void Initialize()
        {
            this.hash = DefaultSeed;
        }

        /// <inheritdoc/>
        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            this.hash = Update(GetDefaultTable(), this.hash, array, ibStart, cbSize);
        }

        /// <inheritdoc/>
        protected override byte[] HashFinal()
        {
            uint crc = ~this.hash;
            return new[] { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc };
        }

        private static uint Update(uint[] table, uint register, byte[] buffer, int start, int size)
        {
            for (int i = start; i < start + size; i++)
            {
                register = (register >> 8) ^ table[(register ^ buffer[i]) & 0xFF];
            }

            return register;
        }

        private static uint[] GetDefaultTable()
        {
            return defaultTable ?? (defaultTable = BuildTable(DefaultPolynomial));
        }

        private static uint[] BuildTable(uint polynomial)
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
