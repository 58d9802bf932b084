/*
 * Models one opcode of a binary code-signing requirement expression, which can be serialized as a
 * big-endian 32-bit value, checked against a signature, rendered as requirement text and asked to
 * fix hashes. Its members are virtual, so more complex expressions can extend each operation while
 * sharing the certificate-hash comparison and hex formatting helpers.
 */
using Dalrilor.Common.IO;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Dalrilor.iOS.CodeSigning.Requirements
{
    internal class Expression
    {
        /// <summary>
        /// Byte table compared by VerifyCertificateHash with the signer certificate's hash for both
        /// anchor opcodes.
        /// </summary>
        private static readonly byte[] AppleAnchorHash = new byte[] { 0x61, 0x1E, 0x5B, 0x66, 0x2C, 0x59, 0x3A, 0x08, 0xFF, 0x58, 0xD1, 0x4A, 0xE2, 0x24, 0x52, 0xD1, 0x98, 0xDF, 0x6C, 0x60 };

        public Expression(ExprOp exprOp)
        {
            // Only named ExprOp values are accepted, so a combined or unknown numeric opcode
            // throws here rather than reaching ToString's fallback branches.
            if (!Enum.IsDefined(typeof(ExprOp), exprOp))
            {
                throw new ArgumentOutOfRangeException("exprOp");
            }

            this.ExprOp = exprOp;
        }

        public ExprOp ExprOp
        {
            get; private set;
        }

        /// <summary>
        /// Four bytes, matching the single UInt32 that Write emits; must stay in step with Write.
        /// </summary>
        public virtual int Size
        {
            get { return Marshal.SizeOf<UInt32>(); }
        }

        /// <summary>
        /// Writes an expression to a binary file.
        /// </summary>
        /// <param name="writer">A BinaryWriter that writes the expression to the file.</param>
        public virtual void Write(BinaryWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            writer.WriteBigEndian((UInt32)this.ExprOp);
        }

        public virtual bool Verify(ICodeSign codeSign)
        {
            switch (this.ExprOp)
            {
                case ExprOp.False:
                    return false;
                case ExprOp.True:
                    return true;
                case ExprOp.AppleAnchor:
                case ExprOp.AppleGenericAnchor:
                    // The result goes straight into VerifyCertificateHash, which treats a null
                    // certificate as a failed match.
                    var certificate = codeSign.GetSignerCertificate(-1);

                    return this.VerifyCertificateHash(certificate, AppleAnchorHash);
                case ExprOp.TrustedCerts:
                    return true;
                default:
                    return false;
            }
        }

        public void Fix(ICodeSign codeSign)
        {
            this.Fix(codeSign, false);
        }

        ///<summary>
        /// Fixes hashes inside the expression.
        ///</summary>
        ///<param name="codeSign">The object providing the signature information for the requirement.</param>
        ///<param name="inNegation">Whether the expression has an odd number of 'not' expressions between it and the top level.</param>
        public virtual void Fix(ICodeSign codeSign, bool inNegation)
        {
            if (codeSign == null)
            {
                throw new ArgumentNullException("codeSign");
            }
        }

        public override string ToString()
        {
            return this.ToString(SyntaxLevel.Top);
        }

        public virtual string ToString(SyntaxLevel level)
        {
            switch (this.ExprOp)
            {
                case ExprOp.False: return "false";
                case ExprOp.True: return "true";
                case ExprOp.AppleAnchor: return "anchor apple";
                case ExprOp.AppleGenericAnchor: return "anchor apple generic";
                case ExprOp.TrustedCerts: return "anchor trusted";
                default:
                    // GenericFalse is tested before GenericSkip, so an opcode carrying both flags
                    // renders as false; the printed number keeps only the low 24 bits of the
                    // opcode.
                    if ((ExprOp & ExprOp.GenericFalse) == ExprOp.GenericFalse)
                    {
                        return string.Format("false /* opcode {0}*/", ExprOp & (ExprOp)0xffffff);
                    }
                    else if ((ExprOp & ExprOp.GenericSkip) == ExprOp.GenericSkip)
                    {
                        return string.Format("/* opcode {0} */", ExprOp & (ExprOp)0xffffff);
                    }

                    return string.Format("OPCODE {0} NOT UNDERSTOOD", ExprOp);
            }
        }

        /// <summary>
        /// Writes each byte as two hex digits, then uppercases the text, so {0x0A, 0xFF} gives
        /// "0AFF" and an empty array gives an empty string.
        /// </summary>
        protected static string GetHash(byte[] hash)
        {
            StringBuilder sb = new StringBuilder(hash.Length * 2);

            foreach (byte b in hash)
            {
                sb.AppendFormat("{0:x2}", b);
            }

            return sb.ToString().ToUpperInvariant();
        }

        protected bool VerifyCertificateHash(X509Certificate certificate, byte[] expectedHash)
        {
            // A missing certificate or expected hash counts as a mismatch rather than an error.
            if ((certificate == null) || (expectedHash == null))
            {
                return false;
            }

            byte[] actualHash = certificate.GetCertHash();
            // SequenceEqual requires the same length and byte order, so a hash of any other length
            // never matches.
            return expectedHash.SequenceEqual(actualHash);
        }
    }
}
