/*
 * Turns a requirement set blob into text in the code requirement language by recursive descent
 * over its compiled expressions. Format reads the set header and index with one cursor. For each
 * index entry it starts a second cursor at the requirement's offset, checks the magic and the
 * form, and prints one line of the form type => expression. An instance is just the byte array
 * plus a moving position, and every Read method consumes big-endian words or padded data there.
 * Operands must therefore be read in exactly the order each operation encodes them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Dalrilor.iOS.CodeSigning.Requirements
{
    /// <summary>
    /// Writes a compiled requirement set (the requirements blob of a code signature) in the
    /// code requirement language, one requirement a line, such as
    /// <c>designated =&gt; identifier "com.example.app" and anchor apple generic</c>.
    /// </summary>
    internal class RequirementsFormatter
    {
        private const uint RequirementSetMagic = 0xfade0c01;
        private const uint RequirementMagic = 0xfade0c00;
        private const uint ExpressionForm = 1;

        /// <summary>
        /// The table is indexed by requirement type code, so 3 prints as designated. A code at or
        /// past the end of the table, such as 7, prints as its number.
        /// </summary>
        private static readonly string[] RequirementTypes = { null, "host", "guest", "designated", "library", "plugin" };

        private readonly byte[] data;
        private int position;

        /// <summary>
        /// Only Format creates instances: one for the set index and one per requirement.
        /// </summary>
        private RequirementsFormatter(byte[] data, int position)
        {
            this.data = data;
            this.position = position;
        }

        /// <summary>
        /// Formats a requirement set blob.
        /// </summary>
        /// <param name="blob">
        /// The blob, starting with its magic number.
        /// </param>
        /// <returns>
        /// The requirements as text.
        /// </returns>
        public static string Format(byte[] blob)
        {
            var set = new RequirementsFormatter(blob, 0);
            if (set.ReadUInt32() != RequirementSetMagic)
            {
                throw new InvalidDataException("The requirements blob has a wrong magic number.");
            }

            // The length fields of the set and of each requirement are skipped without checks;
            // each expression is read until it ends.
            set.ReadUInt32(); // length
            uint count = set.ReadUInt32();
            var lines = new List<string>();

            for (uint i = 0; i < count; i++)
            {
                uint type = set.ReadUInt32();
                int offset = (int)set.ReadUInt32();

                // Using a separate cursor keeps the set cursor on the next index entry.
                var requirement = new RequirementsFormatter(blob, offset);
                if (requirement.ReadUInt32() != RequirementMagic)
                {
                    throw new InvalidDataException("A requirement has a wrong magic number.");
                }

                requirement.ReadUInt32(); // length
                if (requirement.ReadUInt32() != ExpressionForm)
                {
                    throw new InvalidDataException("A requirement is not in expression form.");
                }

                string name = type < RequirementTypes.Length ? RequirementTypes[type] : type.ToString();
                lines.Add(name + " => " + requirement.ReadExpression(SyntaxLevel.Top));
            }

            return string.Join("\n", lines);
        }

        private string ReadExpression(SyntaxLevel level)
        {
            // The flag bits are masked off, so an operation outside the known codes throws
            // whatever its flags say.
            ExprOp op = (ExprOp)(this.ReadUInt32() & 0x00ffffff);

            switch (op)
            {
                case ExprOp.False: return "false";
                case ExprOp.True: return "true";
                case ExprOp.Ident: return "identifier " + this.ReadString();
                case ExprOp.AppleAnchor: return "anchor apple";
                case ExprOp.AppleGenericAnchor: return "anchor apple generic";
                case ExprOp.TrustedCerts: return "anchor trusted";
                case ExprOp.Notarized: return "notarized";
                case ExprOp.LegacyDevID: return "legacy";
                case ExprOp.AnchorHash: return "certificate " + this.ReadSlot() + " = " + this.ReadHash();
                case ExprOp.TrustedCert: return "certificate " + this.ReadSlot() + " trusted";
                case ExprOp.InfoKeyValue: return "info[" + this.ReadKey() + "] = " + this.ReadString();
                case ExprOp.CDHash: return "cdhash " + this.ReadHash();
                case ExprOp.Platform: return "platform = " + this.ReadUInt32();
                case ExprOp.NamedAnchor: return "anchor apple " + this.ReadKey();
                case ExprOp.NamedCode: return "(" + this.ReadKey() + ")";
                // The operand of ! is read at the Primary level, which ReadBinary compares against
                // when it decides on parentheses.
                case ExprOp.Not: return "! " + this.ReadExpression(SyntaxLevel.Primary);
                case ExprOp.InfoKeyField: return "info[" + this.ReadKey() + "]" + this.ReadMatch();
                case ExprOp.EntitlementField: return "entitlement[" + this.ReadKey() + "]" + this.ReadMatch();
                case ExprOp.CertField: return "certificate " + this.ReadSlot() + "[" + this.ReadKey() + "]" + this.ReadMatch();
                case ExprOp.CertGeneric: return "certificate " + this.ReadSlot() + "[field." + this.ReadOid() + "]" + this.ReadMatch();
                case ExprOp.CertPolicy: return "certificate " + this.ReadSlot() + "[policy." + this.ReadOid() + "]" + this.ReadMatch();
                case ExprOp.CertFieldDate: return "certificate " + this.ReadSlot() + "[timestamp." + this.ReadOid() + "]" + this.ReadMatch();
                case ExprOp.And:
                    return this.ReadBinary(" and ", SyntaxLevel.And, level);
                case ExprOp.Or:
                    return this.ReadBinary(" or ", SyntaxLevel.Or, level);
                default:
                    throw new InvalidDataException($"The requirement holds the unknown operation {(uint)op}.");
            }
        }

        /// <summary>
        /// Both operands are read at the operator's own level. The text is wrapped in parentheses
        /// when the caller's level compares lower than own, so grouping follows the order of the
        /// SyntaxLevel values.
        /// </summary>
        private string ReadBinary(string separator, SyntaxLevel own, SyntaxLevel level)
        {
            string text = this.ReadExpression(own) + separator + this.ReadExpression(own);
            return level < own ? "(" + text + ")" : text;
        }

        private string ReadMatch()
        {
            // Codes 0 (exists) and 14 (absent) take no operand, 1 to 8 take one data value, and 9
            // to 13 take a 64-bit timestamp. Codes 3 and 4 print a prefix or suffix match as a
            // quoted wildcard pattern; for example, data abc under code 3 prints = "abc*".
            uint match = this.ReadUInt32();

            switch (match)
            {
                case 0: return " /* exists */";
                case 1: return " = " + this.ReadString();
                case 2: return " ~ " + this.ReadString();
                case 3: return " = " + Quote(this.ReadText() + "*");
                case 4: return " = " + Quote("*" + this.ReadText());
                case 5: return " < " + this.ReadString();
                case 6: return " > " + this.ReadString();
                case 7: return " <= " + this.ReadString();
                case 8: return " >= " + this.ReadString();
                case 9: return " = timestamp " + this.ReadInt64();
                case 10: return " < timestamp " + this.ReadInt64();
                case 11: return " > timestamp " + this.ReadInt64();
                case 12: return " <= timestamp " + this.ReadInt64();
                case 13: return " >= timestamp " + this.ReadInt64();
                case 14: return " absent";
                default:
                    throw new InvalidDataException($"The requirement holds the unknown match operation {match}.");
            }
        }

        private string ReadSlot()
        {
            // The slot is stored unsigned, so the cast turns 0xffffffff into -1, which prints as
            // root. Slot 0 prints leaf, and slot 1 prints 1.
            int slot = (int)this.ReadUInt32();
            return slot == 0 ? "leaf" : slot == -1 ? "root" : slot.ToString();
        }

        private string ReadKey()
        {
            return Encoding.UTF8.GetString(this.ReadData());
        }

        private string ReadText()
        {
            return Encoding.UTF8.GetString(this.ReadData());
        }

        /// <summary>
        /// Printable ASCII (0x20 to 0x7e) is quoted and escaped; anything else prints as hex. Bytes
        /// 61 62 give "ab", bytes 00 ff give H"00ff", and an empty value gives "" because All is
        /// true when there are no bytes.
        /// </summary>
        private string ReadString()
        {
            byte[] value = this.ReadData();

            if (value.All(b => b >= 0x20 && b < 0x7f))
            {
                return Quote(Encoding.ASCII.GetString(value));
            }

            return "H\"" + string.Concat(value.Select(b => b.ToString("x2"))) + "\"";
        }

        private string ReadHash()
        {
            return "H\"" + string.Concat(this.ReadData().Select(b => b.ToString("x2"))) + "\"";
        }

        private string ReadOid()
        {
            // The field is the DER content of an object identifier: the first byte holds the
            // first two arcs, the others are base-128 with the high bit marking continuation.
            byte[] oid = this.ReadData();
            // An empty value prints as an empty identifier.
            if (oid.Length == 0)
            {
                return string.Empty;
            }

            // For example, bytes 2a 86 48: 42 splits into arcs 1 and 2, then 0x86 has its high bit
            // set, so 6 is carried. Next, 0x48 completes (6 << 7) | 0x48 = 840, which gives
            // 1.2.840.
            var arcs = new List<string> { (oid[0] / 40).ToString(), (oid[0] % 40).ToString() };
            ulong arc = 0;

            for (int i = 1; i < oid.Length; i++)
            {
                arc = (arc << 7) | (uint)(oid[i] & 0x7f);
                if ((oid[i] & 0x80) == 0)
                {
                    arcs.Add(arc.ToString());
                    arc = 0;
                }
            }

            return string.Join(".", arcs);
        }

        private static string Quote(string value)
        {
            // Backslashes are escaped before quotes, so the backslashes added for the quotes are
            // not doubled.
            return "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        private byte[] ReadData()
        {
            // The length word is read first and that many bytes are copied from the cursor;
            // Array.Copy throws if the length runs past the data.
            int length = (int)this.ReadUInt32();
            byte[] value = new byte[length];
            Array.Copy(this.data, this.position, value, 0, length);

            // Data is padded to a multiple of 4 bytes.
            this.position += (length + 3) & ~3;
            return value;
        }

        private long ReadInt64()
        {
            // The high word is read first, because C# evaluates the left operand of | first. The
            // low word is a uint, so it joins without sign extension.
            long high = this.ReadUInt32();
            return (high << 32) | this.ReadUInt32();
        }

        private uint ReadUInt32()
        {
            // Checking the bounds first makes a short blob throw InvalidDataException. The bytes
            // fa de 0c 01 read as 0xfade0c01, and the cursor moves on by 4.
            if (this.position + 4 > this.data.Length)
            {
                throw new InvalidDataException("The requirements blob ends early.");
            }

            uint value = ((uint)this.data[this.position] << 24) | ((uint)this.data[this.position + 1] << 16) | ((uint)this.data[this.position + 2] << 8) | this.data[this.position + 3];
            this.position += 4;
            return value;
        }
    }
}
