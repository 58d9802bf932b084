/*
 * Parses a code directory blob from a CodeSigner's signature, lets callers read and recompute its
 * special-slot and per-page hashes, and writes the rebuilt blob back to the signer. The
 * constructor decodes the big-endian header fields and keeps the fixed header bytes as they are.
 * WriteHash, ClearSlot and WriteApplicationHashes change only the in-memory hash arrays and header
 * counts. Nothing reaches the signer until Save serializes the directory and hands it to SetBlob
 * for the same slot. Hashes are taken over the package's Info and CodeResources files, over other
 * blobs of the signer, or over pages of the code the signer reads.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Dalrilor.Common.IO;
using Dalrilor.Common.Zip;

namespace Dalrilor.iOS.CodeSigning
{
    /// <summary>
    /// A code directory blob (magic <c>0xfade0c02</c>) of an embedded signature. The blob is
    /// parsed into its header, identifiers and hashes, and laid out again by <see cref="Save"/>:
    /// the header, the identifier, the team identifier, the special slot hashes (slot n stands n
    /// hashes in front of the hash offset) and the code page hashes.
    /// </summary>
    internal class CodeDirectory : ICodeDirectory
    {
        private const uint Magic = 0xfade0c02;
        /// <summary>
        /// From this version on, offset 48 of the header holds the team identifier offset; older
        /// directories have no such field.
        /// </summary>
        private const uint TeamIdentifierVersion = 0x20200;

        private readonly CodeSigner signer;
        private readonly CodeSlotNumber slot;
        /// <summary>
        /// The fixed header exactly as read; Save writes it back unchanged and only patches the
        /// offsets, counts and code limit, so fields such as flags, hash size and page size keep
        /// their parsed values.
        /// </summary>
        private readonly byte[] headerBytes;
        private CodeDirectoryHeader header;
        /// <summary>
        /// Index n - 1 holds special slot n, so slot 1 is at index 0.
        /// </summary>
        private byte[][] specialHashes;
        private byte[][] codeHashes;

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeDirectory"/> class.
        /// </summary>
        /// <param name="signer">
        /// The signature the directory belongs to.
        /// </param>
        /// <param name="slot">
        /// The slot of the directory in the signature.
        /// </param>
        /// <param name="blob">
        /// The directory blob.
        /// </param>
        public CodeDirectory(CodeSigner signer, CodeSlotNumber slot, byte[] blob)
        {
            this.signer = signer;
            this.slot = slot;

            if (ReadUInt32(blob, 0) != Magic)
            {
                throw new InvalidDataException("The code directory has a wrong magic number.");
            }

            // All multi-byte fields are big-endian; see ReadUInt32.
            uint hashOffset = ReadUInt32(blob, 16);
            uint identOffset = ReadUInt32(blob, 20);
            this.header = new CodeDirectoryHeader()
            {
                Version = ReadUInt32(blob, 8),
                Flags = ReadUInt32(blob, 12),
                SpecialSlotCount = ReadUInt32(blob, 24),
                CodeSlotCount = ReadUInt32(blob, 28),
                CodeLimit = ReadUInt32(blob, 32),
                HashSize = blob[36],
                HashType = blob[37],
                Platform = blob[38],
                PageSize = blob[39],
            };

            uint teamOffset = this.header.Version >= TeamIdentifierVersion ? ReadUInt32(blob, 48) : 0;
            this.AppIdentifier = ReadString(blob, identOffset);
            this.TeamIdentifier = teamOffset == 0 ? null : ReadString(blob, teamOffset);

            // The fixed fields end where the first variable item starts.
            uint headerLength = new[] { identOffset, teamOffset == 0 ? identOffset : teamOffset, hashOffset - (this.header.SpecialSlotCount * this.header.HashSize) }.Min();
            // Any bytes between the fixed fields and the first variable item are kept as part of
            // the header, so Save places the identifier directly after them.
            this.headerBytes = blob.Take((int)headerLength).ToArray();

            int size = this.header.HashSize;
            // Special slot n lies n hashes before the hash offset; for example, with 32-byte
            // hashes, slot 2 starts at hashOffset - 64.
            this.specialHashes = Enumerable.Range(1, (int)this.header.SpecialSlotCount).Select(n => blob.Skip((int)hashOffset - (n * size)).Take(size).ToArray()).ToArray();
            this.codeHashes = Enumerable.Range(0, (int)this.header.CodeSlotCount).Select(n => blob.Skip((int)hashOffset + (n * size)).Take(size).ToArray()).ToArray();
        }

        /// <inheritdoc/>
        public CodeDirectoryHeader Header => this.header;

        /// <inheritdoc/>
        public string AppIdentifier { get; private set; }

        /// <inheritdoc/>
        public string TeamIdentifier { get; set; }

        /// <inheritdoc/>
        public int ApplicationSlotCount => this.codeHashes.Length;

        /// <inheritdoc/>
        public byte[] ExtractHash(CodeSlotNumber slot)
        {
            // A slot past the stored count reads as an all-zero hash of the header's hash size,
            // the same value ClearSlot writes.
            return (uint)slot <= this.specialHashes.Length ? this.specialHashes[(int)slot - 1] : new byte[this.header.HashSize];
        }

        /// <inheritdoc/>
        public byte[] ExtractApplicationHash(int index)
        {
            return this.codeHashes[index];
        }

        /// <inheritdoc/>
        public void WriteHash(CodeSlotNumber slot)
        {
            byte[] data;

            switch (slot)
            {
                case CodeSlotNumber.InfoSlot:
                    // The Info slot hashes the raw bytes of the package's Info file; a missing
                    // package or file leaves data null.
                    data = ReadAll(this.signer.Package?.OpenInfo(EntryOpenOptions.Read));
                    break;
                case CodeSlotNumber.ResourceDirSlot:
                    data = ReadAll(this.signer.Package?.OpenCodeResources(EntryOpenOptions.Read));
                    break;
                default:
                    // Any other slot hashes a blob of the same signature, so that blob must
                    // already hold its final bytes when this runs.
                    data = this.signer.GetBlob(slot);
                    break;
            }

            // A slot whose file or blob is absent keeps a zero hash.
            this.SetSpecialHash(slot, data == null ? new byte[this.header.HashSize] : this.Hash(data));
        }

        /// <inheritdoc/>
        public void ClearSlot(CodeSlotNumber slot)
        {
            this.SetSpecialHash(slot, new byte[this.header.HashSize]);
        }

        /// <inheritdoc/>
        public void WriteApplicationHashes()
        {
            // The code runs up to the signature, which is always the last data of the image.
            uint codeLimit = this.signer.CodeLimit;
            byte[] code = this.signer.ReadCode(codeLimit);
            // PageSize stores the base-2 logarithm of the page size; for example, 12 gives
            // 4096-byte pages.
            int pageSize = 1 << this.header.PageSize;
            // Rounds up so a partial last page gets its own hash: a code limit of 10000 with
            // 4096-byte pages gives 3 pages, the last covering 1808 bytes.
            int count = (int)((codeLimit + pageSize - 1) / pageSize);

            this.codeHashes = Enumerable.Range(0, count).Select(n => this.Hash(code.Skip(n * pageSize).Take(pageSize).ToArray())).ToArray();
            // CodeLimit and CodeSlotCount are updated together with the hashes, because Save
            // writes CodeSlotCount from the header, not from the array length.
            this.header.CodeLimit = codeLimit;
            this.header.CodeSlotCount = (uint)count;
        }

        /// <inheritdoc/>
        public void Save()
        {
            byte[] ident = Encoding.UTF8.GetBytes(this.AppIdentifier + "\0");
            byte[] team = this.TeamIdentifier == null ? Array.Empty<byte>() : Encoding.UTF8.GetBytes(this.TeamIdentifier + "\0");
            int size = this.header.HashSize;
            // Because the header is copied verbatim, the identifier starts right after it, and the
            // team identifier follows the identifier's NUL terminator.
            int identOffset = this.headerBytes.Length;
            int teamOffset = identOffset + ident.Length;
            // The hash offset points past the special hashes, which sit between the team
            // identifier and the code hashes.
            int hashOffset = teamOffset + team.Length + (this.specialHashes.Length * size);
            int length = hashOffset + (this.codeHashes.Length * size);

            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(this.headerBytes);
                writer.Write(ident);
                writer.Write(team);

                // Writes the special hashes from the highest slot down, so slot 1 ends up directly
                // in front of the hash offset.
                for (int n = this.specialHashes.Length; n > 0; n--)
                {
                    writer.Write(this.specialHashes[n - 1]);
                }

                foreach (var hash in this.codeHashes)
                {
                    writer.Write(hash);
                }

                // The header fields are patched after the body is written, because only then are
                // all offsets and the total length known.
                writer.Seek(4, SeekOrigin.Begin);
                writer.WriteBigEndian((uint)length);
                writer.Seek(16, SeekOrigin.Begin);
                writer.WriteBigEndian((uint)hashOffset);
                writer.WriteBigEndian((uint)identOffset);
                writer.WriteBigEndian((uint)this.specialHashes.Length);
                writer.WriteBigEndian(this.header.CodeSlotCount);
                writer.WriteBigEndian(this.header.CodeLimit);

                if (this.header.Version >= TeamIdentifierVersion)
                {
                    writer.Seek(48, SeekOrigin.Begin);
                    // Zero marks a directory without a team identifier, matching how the
                    // constructor reads it back.
                    writer.WriteBigEndian(this.TeamIdentifier == null ? 0 : (uint)teamOffset);
                }

                writer.Flush();
                // The rebuilt blob replaces the one in the signer at the slot this directory was
                // read from.
                this.signer.SetBlob(this.slot, stream.ToArray());
            }
        }

        private static byte[] ReadAll(Stream stream)
        {
            if (stream == null)
            {
                return null;
            }

            // The stream is disposed here, so callers pass ownership of it.
            using (stream)
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        private static uint ReadUInt32(byte[] data, uint offset)
        {
            return ((uint)data[offset] << 24) | ((uint)data[offset + 1] << 16) | ((uint)data[offset + 2] << 8) | data[offset + 3];
        }

        private static string ReadString(byte[] data, uint offset)
        {
            // The string runs from the offset up to the next NUL byte.
            int end = Array.IndexOf(data, (byte)0, (int)offset);
            return Encoding.UTF8.GetString(data, (int)offset, end - (int)offset);
        }

        private void SetSpecialHash(CodeSlotNumber slot, byte[] hash)
        {
            // Writing a slot beyond the current count adds the slots up to it.
            if ((uint)slot > this.specialHashes.Length)
            {
                // For example, with 5 stored slots, writing slot 7 appends 2 zero hashes and
                // raises the count to 7; the new slot is then filled below.
                this.specialHashes = this.specialHashes.Concat(Enumerable.Range(0, (int)slot - this.specialHashes.Length).Select(n => new byte[this.header.HashSize])).ToArray();
                this.header.SpecialSlotCount = (uint)this.specialHashes.Length;
            }

            this.specialHashes[(int)slot - 1] = hash;
        }

        private byte[] Hash(byte[] data)
        {
            // Hash type 1 selects SHA-1; every other value selects SHA-256.
            using (HashAlgorithm algorithm = this.header.HashType == 1 ? (HashAlgorithm)SHA1.Create() : SHA256.Create())
            {
                // SHA-256 directories may store truncated hashes.
                return algorithm.ComputeHash(data).Take(this.header.HashSize).ToArray();
            }
        }
    }
}
