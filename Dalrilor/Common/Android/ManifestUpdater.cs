using AndroidXml.Res;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
namespace Dalrilor.Common.Android
{
    using ChunkType = AndroidXml.Res.ResourceType;

    /// <summary>
    /// Rewrites the strings of a compiled (binary XML) <c>AndroidManifest.xml</c> file, without
    /// recompiling it.
    /// </summary>
    public static class ManifestUpdater
    {
        /// <summary>
        /// Copies a compiled manifest, replacing every string of its string pool that equals a key
        /// of <paramref name="replacements"/> by the value of that key. Element names, attribute
        /// names and attribute values all live in the pool, and the chunks after it refer to the
        /// strings by index, so they are copied unchanged.
        /// </summary>
        /// <param name="source">
        /// A <see cref="Stream"/> positioned at the start of the compiled manifest.
        /// </param>
        /// <param name="target">
        /// The <see cref="Stream"/> to which the updated manifest is written.
        /// </param>
        /// <param name="replacements">
        /// The strings to replace, mapped to their new values.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public static async Task UpdateStringsInPackage(Stream source, Stream target, Dictionary<string, string> replacements)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            if (replacements == null)
            {
                throw new ArgumentNullException(nameof(replacements));
            }

            byte[] manifest;

            using (MemoryStream buffer = new MemoryStream())
            {
                await source.CopyToAsync(buffer).ConfigureAwait(false);
                manifest = buffer.ToArray();
            }

            using (ResReader reader = new ResReader(new MemoryStream(manifest)))
            {
                ResChunk_header document = reader.ReadResChunk_header();

                if (document.Type != ChunkType.RES_XML_TYPE)
                {
                    throw new AndroidManifestException("The manifest is not a compiled XML file.");
                }

                // The string pool is the first chunk after the document header.
                int poolStart = document.HeaderSize;
                reader.BaseStream.Position = poolStart;
                ResChunk_header poolChunk = reader.ReadResChunk_header();

                if (poolChunk.Type != ChunkType.RES_STRING_POOL_TYPE)
                {
                    throw new AndroidManifestException("The compiled manifest does not start with a string pool.");
                }

                ResStringPool_header poolHeader = reader.ReadResStringPool_header(poolChunk);
                ResStringPool pool = reader.ReadResStringPool(poolHeader);

                string[] strings = pool.StringData.Select(s => replacements.TryGetValue(s, out string value) ? value : s).ToArray();

                // The style offsets follow the string offsets; the style data runs from
                // StylesStart to the end of the pool. Styles refer to strings by index only.
                int styleOffsetsStart = poolStart + poolChunk.HeaderSize + (4 * (int)poolHeader.StringCount);
                byte[] styleOffsets = manifest.Skip(styleOffsetsStart).Take(4 * (int)poolHeader.StyleCount).ToArray();
                byte[] styles = poolHeader.StyleCount == 0 ? new byte[0] : manifest.Skip(poolStart + (int)poolHeader.StylesStart).Take((int)poolChunk.Size - (int)poolHeader.StylesStart).ToArray();

                byte[] newPool = WriteStringPool(poolHeader, strings, styleOffsets, styles);
                int rest = poolStart + (int)poolChunk.Size;

                using (BinaryWriter writer = new BinaryWriter(target, Encoding.UTF8, leaveOpen: true))
                {
                    writer.Write((ushort)document.Type);
                    writer.Write(document.HeaderSize);
                    writer.Write((uint)(document.HeaderSize + newPool.Length + (manifest.Length - rest)));
                    writer.Write(manifest, 8, document.HeaderSize - 8);
                    writer.Write(newPool);
                    writer.Write(manifest, rest, manifest.Length - rest);
                }
            }
        }

        /// <summary>
        /// Writes a string pool chunk in the encoding of the original pool. The pool is no longer
        /// sorted once strings are replaced, so the sorted flag is cleared.
        /// </summary>
        private static byte[] WriteStringPool(ResStringPool_header original, string[] strings, byte[] styleOffsets, byte[] styles)
        {
            bool utf8 = (original.Flags & StringPoolFlags.UTF8Flag) != 0;
            List<byte> data = new List<byte>();
            List<uint> offsets = new List<uint>();

            foreach (string value in strings)
            {
                offsets.Add((uint)data.Count);

                if (utf8)
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(value);
                    data.AddRange(EncodeLength8(value.Length));
                    data.AddRange(EncodeLength8(bytes.Length));
                    data.AddRange(bytes);
                    data.Add(0);
                }
                else
                {
                    data.AddRange(EncodeLength16(value.Length));
                    data.AddRange(Encoding.Unicode.GetBytes(value));
                    data.AddRange(new byte[2]);
                }
            }

            while (data.Count % 4 != 0)
            {
                data.Add(0);
            }

            const int HeaderSize = 28;
            uint stringsStart = (uint)(HeaderSize + (4 * strings.Length) + styleOffsets.Length);
            uint stylesStart = styles.Length == 0 ? 0 : stringsStart + (uint)data.Count;

            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write((ushort)ChunkType.RES_STRING_POOL_TYPE);
                writer.Write((ushort)HeaderSize);
                writer.Write((uint)(stringsStart + data.Count + styles.Length));
                writer.Write((uint)strings.Length);
                writer.Write(original.StyleCount);
                writer.Write((uint)(original.Flags & ~StringPoolFlags.SORTED_FLAG));
                writer.Write(stringsStart);
                writer.Write(stylesStart);

                foreach (uint offset in offsets)
                {
                    writer.Write(offset);
                }

                writer.Write(styleOffsets);
                writer.Write(data.ToArray());
                writer.Write(styles);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// A UTF-8 pool length: one byte, or two with the top bit of the first set.
        /// </summary>
        private static byte[] EncodeLength8(int length)
        {
            return length > 0x7F ? new byte[] { (byte)(0x80 | (length >> 8)), (byte)length } : new byte[] { (byte)length };
        }

        /// <summary>
        /// A UTF-16 pool length: one 16-bit word, or two with the top bit of the first set.
        /// </summary>
        private static byte[] EncodeLength16(int length)
        {
            return length > 0x7FFF
                ? BitConverter.GetBytes((ushort)(0x8000 | (length >> 16))).Concat(BitConverter.GetBytes((ushort)length)).ToArray()
                : BitConverter.GetBytes((ushort)length);
        }
    }
}
