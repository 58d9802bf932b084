/*
 * Parses a requirement set blob into its separate requirements, rewrites them so they name a new
 * signer's leaf certificate, and serializes the set back. The constructor uses the blob's index to
 * split it into (type, requirement blob) pairs. Fix walks each expression-form requirement with
 * CopyExpression, which copies every operation and operand word for word into a new buffer, except
 * the leaf certificate hash and the leaf common-name equality value. ToArray rebuilds the index
 * and the offsets from the current pairs. Integers are big-endian 32-bit words, and data operands
 * are length-prefixed and padded to four bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Dalrilor.Common.IO;

namespace Dalrilor.iOS.CodeSigning.Requirements
{
    /// <summary>
    /// The requirement set of a code signature (magic <c>0xfade0c01</c>): the compiled code
    /// requirements by type, such as the designated requirement.
    /// </summary>
    public class RequirementSet
    {
        /// <summary>
        /// These are the magic numbers of a set and of a single requirement, the code of the
        /// expression form, and the match codes for exists, equal and absent, which CopyMatch
        /// treats specially.
        /// </summary>
        private const uint RequirementSetMagic = 0xfade0c01;
        private const uint RequirementMagic = 0xfade0c00;
        private const uint ExpressionForm = 1;
        private const uint MatchExists = 0;
        private const uint MatchEqual = 1;
        private const uint MatchAbsent = 14;

        /// <summary>
        /// Each pair is a type code and the whole requirement blob, including its own magic, length
        /// and form header. The pairs stay in blob order, and ToArray writes them back in that
        /// order.
        /// </summary>
        private readonly List<KeyValuePair<uint, byte[]>> requirements = new List<KeyValuePair<uint, byte[]>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="RequirementSet"/> class.
        /// </summary>
        /// <param name="blob">
        /// The requirement set blob, or <c>null</c> for an empty set.
        /// </param>
        public RequirementSet(byte[] blob)
        {
            // A null blob leaves the set empty, so ToArray produces a 12-byte header with a count
            // of zero.
            if (blob == null)
            {
                return;
            }

            if (ReadUInt32(blob, 0) != RequirementSetMagic)
            {
                throw new InvalidDataException("The requirements blob has a wrong magic number.");
            }

            // The layout is magic at 0, total length at 4 (not checked) and count at 8, then one
            // 8-byte index entry per requirement holding its type and its offset from the blob
            // start. For example, entry 1 has its type at 20 and its offset at 24.
            uint count = ReadUInt32(blob, 8);

            for (int i = 0; i < count; i++)
            {
                uint type = ReadUInt32(blob, 12 + (8 * i));
                // An offset above int.MaxValue turns negative in this cast, and ReadUInt32's range
                // check then rejects it.
                int offset = (int)ReadUInt32(blob, 16 + (8 * i));
                // A requirement's own length sits 4 bytes in, after its magic, and covers the
                // whole requirement including its header.
                int length = (int)ReadUInt32(blob, offset + 4);
                this.requirements.Add(new KeyValuePair<uint, byte[]>(type, blob.Skip(offset).Take(length).ToArray()));
            }
        }

        /// <summary>
        /// Rewrites the parts of the requirements that name the signer's leaf certificate: its
        /// hash (<c>certificate leaf = H"..."</c>) and its common name
        /// (<c>certificate leaf[subject.CN] = "..."</c>) are replaced by those of the certificate
        /// that now signs the code.
        /// </summary>
        /// <param name="codeSign">
        /// The signature which holds the new signer certificate.
        /// </param>
        public void Fix(ICodeSign codeSign)
        {
            if (codeSign == null)
            {
                throw new ArgumentNullException(nameof(codeSign));
            }

            // Slot 0 is the leaf. When the signature has no leaf certificate, every requirement
            // stays as it is.
            X509Certificate2 leaf = codeSign.GetSignerCertificate(0);

            if (leaf == null)
            {
                return;
            }

            for (int i = 0; i < this.requirements.Count; i++)
            {
                byte[] requirement = this.requirements[i].Value;

                // Only expression-form requirements can be walked; any other form is kept byte for
                // byte.
                if (ReadUInt32(requirement, 8) != ExpressionForm)
                {
                    continue;
                }

                using (var stream = new MemoryStream())
                using (var writer = new BinaryWriter(stream))
                {
                    // The length is written as zero for now, because the rewritten expression can
                    // differ in size from the source. Position 12 skips the source's own magic,
                    // length and form words.
                    writer.WriteBigEndian(RequirementMagic);
                    writer.WriteBigEndian(0);
                    writer.WriteBigEndian(ExpressionForm);
                    int position = 12;
                    CopyExpression(requirement, ref position, writer, leaf);
                    // This back-patches the real total length, which includes the 12-byte header.
                    writer.Seek(4, SeekOrigin.Begin);
                    writer.WriteBigEndian((uint)stream.Length);
                    writer.Flush();
                    this.requirements[i] = new KeyValuePair<uint, byte[]>(this.requirements[i].Key, stream.ToArray());
                }
            }
        }

        /// <summary>
        /// Gets the requirement set as a blob.
        /// </summary>
        /// <returns>
        /// The blob.
        /// </returns>
        public byte[] ToArray()
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                // Data starts after the 12-byte header and the index. With two requirements of 20
                // and 36 bytes, offset starts at 28, the length field is 28 + 56 = 84, and the
                // index holds offsets 28 and 48.
                int offset = 12 + (8 * this.requirements.Count);
                writer.WriteBigEndian(RequirementSetMagic);
                writer.WriteBigEndian((uint)(offset + this.requirements.Sum(r => r.Value.Length)));
                writer.WriteBigEndian((uint)this.requirements.Count);

                foreach (var requirement in this.requirements)
                {
                    writer.WriteBigEndian(requirement.Key);
                    writer.WriteBigEndian((uint)offset);
                    offset += requirement.Value.Length;
                }

                foreach (var requirement in this.requirements)
                {
                    writer.Write(requirement.Value);
                }

                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Returns the requirements in the code requirement language, one a line.
        /// </summary>
        /// <returns>
        /// The requirements as text.
        /// </returns>
        public override string ToString()
        {
            // An empty set gives an empty string without building or parsing a blob.
            return this.requirements.Count == 0 ? string.Empty : RequirementsFormatter.Format(this.ToArray());
        }

        /// <summary>
        /// Copies one expression starting at position, recursing into the operands of And, Or and
        /// Not. It advances position past everything it reads, so the caller goes on at the next
        /// sibling expression.
        /// </summary>
        private static void CopyExpression(byte[] data, ref int position, BinaryWriter writer, X509Certificate2 leaf)
        {
            uint op = ReadUInt32(data, position);
            writer.WriteBigEndian(op);
            position += 4;

            // The switch looks only at the low 24 bits, so flag bits such as GenericFalse leave
            // the operand layout unchanged; the full word was already copied. Operations without
            // operands, such as True or AppleGenericAnchor, match no case, so only their op word
            // is copied.
            switch ((ExprOp)(op & 0x00ffffff))
            {
                case ExprOp.Ident:
                case ExprOp.CDHash:
                case ExprOp.NamedAnchor:
                case ExprOp.NamedCode:
                    CopyData(data, ref position, writer, null);
                    break;
                case ExprOp.InfoKeyValue:
                    CopyData(data, ref position, writer, null);
                    CopyData(data, ref position, writer, null);
                    break;
                case ExprOp.And:
                case ExprOp.Or:
                    CopyExpression(data, ref position, writer, leaf);
                    CopyExpression(data, ref position, writer, leaf);
                    break;
                case ExprOp.Not:
                    CopyExpression(data, ref position, writer, leaf);
                    break;
                case ExprOp.AnchorHash:
                    // The certificate slot is copied unchanged. Only a hash for slot 0 is
                    // replaced, by the leaf's GetCertHash; hashes for other slots, such as the
                    // root at -1, are copied.
                    int hashSlot = CopyInt(data, ref position, writer);
                    CopyData(data, ref position, writer, hashSlot == 0 ? leaf.GetCertHash() : null);
                    break;
                case ExprOp.CertField:
                    int fieldSlot = CopyInt(data, ref position, writer);
                    // ReadString does not move position, so the field name is peeked here, before
                    // CopyData copies it and steps past it.
                    string field = ReadString(data, position);
                    CopyData(data, ref position, writer, null);
                    // Only a leaf subject.CN field gets the new common name, and CopyMatch applies
                    // it only to an equality match.
                    byte[] commonName = fieldSlot == 0 && field == "subject.CN" ? Encoding.UTF8.GetBytes(leaf.GetNameInfo(X509NameType.SimpleName, false)) : null;
                    CopyMatch(data, ref position, writer, commonName);
                    break;
                case ExprOp.CertGeneric:
                case ExprOp.CertPolicy:
                case ExprOp.CertFieldDate:
                    CopyInt(data, ref position, writer);
                    CopyData(data, ref position, writer, null);
                    CopyMatch(data, ref position, writer, null);
                    break;
                case ExprOp.InfoKeyField:
                case ExprOp.EntitlementField:
                    CopyData(data, ref position, writer, null);
                    CopyMatch(data, ref position, writer, null);
                    break;
                case ExprOp.TrustedCert:
                case ExprOp.Platform:
                    CopyInt(data, ref position, writer);
                    break;
            }
        }

        private static void CopyMatch(byte[] data, ref int position, BinaryWriter writer, byte[] replacement)
        {
            // Exists and absent matches carry no operand.
            uint match = (uint)CopyInt(data, ref position, writer);

            if (match == MatchExists || match == MatchAbsent)
            {
                return;
            }

            // Codes from 9 upward (absent was handled above) are timestamp comparisons, each
            // followed by two words.
            if (match >= 9)
            {
                // Date matches carry a 64-bit time.
                CopyInt(data, ref position, writer);
                CopyInt(data, ref position, writer);
                return;
            }

            // Codes 1 to 8 carry one data value. Only equality takes the replacement, so a prefix,
            // suffix or range match on the common name is copied as it is.
            CopyData(data, ref position, writer, match == MatchEqual ? replacement : null);
        }

        private static int CopyInt(byte[] data, ref int position, BinaryWriter writer)
        {
            uint value = ReadUInt32(data, position);
            writer.WriteBigEndian(value);
            position += 4;
            return (int)value;
        }

        /// <summary>
        /// Reads a length-prefixed value padded to 4 bytes, then writes either that value or the
        /// replacement, each with its own length and padding. For example, a 5-byte source advances
        /// position by 4 + 8 = 12, and a 20-byte replacement is written with no padding bytes.
        /// </summary>
        private static void CopyData(byte[] data, ref int position, BinaryWriter writer, byte[] replacement)
        {
            int length = (int)ReadUInt32(data, position);
            byte[] value = replacement ?? data.Skip(position + 4).Take(length).ToArray();
            position += 4 + ((length + 3) & ~3);

            writer.WriteBigEndian((uint)value.Length);
            writer.Write(value);
            writer.Write(new byte[((value.Length + 3) & ~3) - value.Length]);
        }

        private static string ReadString(byte[] data, int position)
        {
            // Decodes a length-prefixed UTF-8 string at the given position without advancing any
            // cursor.
            return Encoding.UTF8.GetString(data, position + 4, (int)ReadUInt32(data, position));
        }

        /// <summary>
        /// Reads a big-endian word. A negative offset, or a read past the end of the blob, throws
        /// InvalidDataException rather than an index error.
        /// </summary>
        private static uint ReadUInt32(byte[] data, int offset)
        {
            if (offset < 0 || offset + 4 > data.Length)
            {
                throw new InvalidDataException("The requirements end early.");
            }

            return ((uint)data[offset] << 24) | ((uint)data[offset + 1] << 16) | ((uint)data[offset + 2] << 8) | data[offset + 3];
        }
    }
}
