/*
 * Re-encodes a CMS signed-data signature, read under BER rules, into a fixed layout. The
 * ContentInfo, its [0] wrapper, the SignedData sequence and the encapsulated content info are
 * written by hand with indefinite lengths and closed with end-of-contents bytes. The elements
 * inside them are re-encoded by AsnWriter with definite lengths. Every digest and signature
 * algorithm identifier is rewritten to carry an explicit NULL parameter, and the encapsulated
 * content is cut down to its content-type OID. Copy, CopySequence, CopySetOf and CopyAll re-encode
 * everything else recursively, and any tag they do not handle raises NotSupportedException.
 */
using System;
using System.Formats.Asn1;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace Dalrilor.iOS.CodeSigning
{
    /// <summary>
    /// Allows normalizing Windows-based signatures to make them behave like Mac-based signatures
    /// (ie. use definite length encoding).
    /// </summary>
    internal static class SignatureNormalizer
    {
        /// <summary>
        /// Parsing under BER accepts both definite and indefinite lengths in the input; the result
        /// is whatever bytes the private overload wrote to the memory stream.
        /// </summary>
        public static byte[] NormalizeSignature(byte[] signature)
        {
            AsnReader reader = new AsnReader(signature, AsnEncodingRules.BER);
            using MemoryStream stream = new MemoryStream();

            NormalizeSignature(reader, stream);

            return stream.ToArray();
        }

        private static void NormalizeSignature(AsnReader reader, Stream stream)
        {
            // Four bytes hold a one-byte tag followed by the 0x80 length octet that marks an
            // indefinite length; for SEQUENCE the two bytes written are 30 80.
            Span<byte> tagData = stackalloc byte[4];
            int tagLength = Asn1Tag.Sequence.Encode(tagData);

            tagData[tagLength++] = 0x80;
            stream.Write(tagData.Slice(0, tagLength));

            // From here the readers consume elements strictly in order, so the reads below must
            // follow the CMS field order or the tag checks will throw.
            var rootReader = reader.ReadSequence(Asn1Tag.Sequence);

            // Write the OID
            var writer = new AsnWriter(AsnEncodingRules.DER);
            Copy(rootReader, writer, Asn1Tag.ObjectIdentifier);
            stream.Write(writer.Encode());

            // Contant specific tag 0
            var tag0 = new Asn1Tag(TagClass.ContextSpecific, 0, isConstructed: true);
            // The [0] wrapper is constructed, so its tag encodes as A0, and with the indefinite
            // length the bytes written are A0 80.
            tagLength = tag0.Encode(tagData);
            tagData[tagLength++] = 0x80;
            stream.Write(tagData.Slice(0, tagLength));

            // Steps through the [0] wrapper to the SignedData sequence, whose fields are then
            // copied one at a time.
            var sequenceReader = rootReader.ReadSequence(tag0).ReadSequence(Asn1Tag.Sequence);

            // Sequence of
            tagLength = Asn1Tag.Sequence.Encode(tagData);
            tagData[tagLength++] = 0x80;
            stream.Write(tagData.Slice(0, tagLength));

            sequenceReader.PeekTag();

            // Version
            writer = new AsnWriter(AsnEncodingRules.DER);
            Copy(sequenceReader, writer, Asn1Tag.Integer);
            stream.Write(writer.Encode());


            writer = new AsnWriter(AsnEncodingRules.DER);
            // A DER writer sorts SET OF contents, so the digest algorithm set can come out
            // reordered as well as gaining NULL parameters.
            PatchDigestAlgorithms(sequenceReader, writer);
            stream.Write(writer.Encode());

            // Opens the encapsulated content info with an indefinite length; the end-of-contents
            // pair written after its OID closes it.
            tagLength = Asn1Tag.Sequence.Encode(tagData);
            tagData[tagLength++] = 0x80;
            stream.Write(tagData.Slice(0, tagLength));

            // CMS Content
            writer = new AsnWriter(AsnEncodingRules.DER);
            // Only the content-type OID is copied from the encapsulated content info; anything
            // after it is not copied, so the output carries no embedded content.
            Copy(sequenceReader.ReadSequence(Asn1Tag.Sequence), writer, Asn1Tag.ObjectIdentifier);
            stream.Write(writer.Encode());

            // Two zero bytes are the end-of-contents marker that closes the indefinite-length
            // sequence opened just above.
            tagData[0] = 0;
            tagData[1] = 0;
            stream.Write(tagData.Slice(0, 2));

            // Certificates
            writer = new AsnWriter(AsnEncodingRules.DER);
            // The certificates field is expected under context-specific tag 0 and goes through
            // CopySequence, which re-encodes each certificate element by element.
            Copy(sequenceReader, writer, new Asn1Tag(TagClass.ContextSpecific, 0, false));
            stream.Write(writer.Encode());

            // SignerInfos
            writer = new AsnWriter(AsnEncodingRules.BER);
            PatchSignerInfos(sequenceReader, writer);

            stream.Write(writer.Encode());

            // These three end-of-contents pairs close, innermost first, the SignedData sequence,
            // the [0] wrapper and the ContentInfo sequence.
            tagData[0] = 0;
            tagData[1] = 0;
            stream.Write(tagData.Slice(0, 2));

            tagData[0] = 0;
            tagData[1] = 0;
            stream.Write(tagData.Slice(0, 2));

            tagData[0] = 0;
            tagData[1] = 0;
            stream.Write(tagData.Slice(0, 2));
        }

        /// <summary>
        /// SignerInfos are rewritten one after another until the set reader is exhausted; an empty
        /// input set produces an empty SET.
        /// </summary>
        private static void PatchSignerInfos(AsnReader reader, AsnWriter writer)
        {
            var setOf = reader.ReadSetOf();

            using (var scope = writer.PushSetOf())
            {
                while (setOf.HasData)
                {
                    PatchSignerInfo(setOf, writer);
                }

                writer.PopSetOf();
            }
        }

        /// <summary>
        /// Fields are read in SignerInfo order and a tag mismatch makes the read throw; nothing
        /// after the encrypted digest is copied.
        /// </summary>
        private static void PatchSignerInfo(AsnReader reader, AsnWriter writer)
        {
            var sequence = reader.ReadSequence();

            using (var scope = writer.PushSequence())
            {
                // Version
                Copy(sequence, writer, Asn1Tag.Integer);

                // SID
                Copy(sequence, writer, Asn1Tag.Sequence);

                // Digest Algorithm
                PatchAlgorithm(sequence, writer);

                // Authenticated attributes
                Copy(sequence, writer, new Asn1Tag(TagClass.ContextSpecific, 0, false));
                // The second algorithm identifier, the signature algorithm, also gets an explicit
                // NULL parameter.
                PatchAlgorithm(sequence, writer);

                // Encrypted digest
                Copy(sequence, writer, Asn1Tag.PrimitiveOctetString);
            }
        }

        /// <summary>
        /// CMS does not require a digest algorithm to contain a NULL parameter value but Apple digital
        /// signatures require one. Write a null value for every digest algorithm.
        /// </summary>
        /// <param name="reader">
        /// The reader from which to read the ASN1 data structures.
        /// </param>
        /// <param name="writer">
        /// The writer to which to write the ASN1 data structures.
        /// </param>
        private static void PatchDigestAlgorithms(AsnReader reader, AsnWriter writer)
        {
            var setOf = reader.ReadSetOf();

            using (var scope = writer.PushSetOf())
            {
                while (setOf.HasData)
                {
                    PatchAlgorithm(setOf, writer);
                }

                writer.PopSetOf();
            }
        }

        /// <summary>
        /// Example: a SEQUENCE holding only the SHA-256 OID and one holding that OID followed by
        /// NULL both come out as OID plus NULL; parameters other than NULL throw
        /// InvalidDataException.
        /// </summary>
        private static void PatchAlgorithm(AsnReader reader, AsnWriter writer)
        {
            var sequence = reader.ReadSequence();

            using (var scope = writer.PushSequence())
            {
                writer.WriteObjectIdentifier(sequence.ReadObjectIdentifier());
                if (sequence.HasData && sequence.PeekTag() == Asn1Tag.Null)
                {
                    sequence.ReadNull();
                }

                if (sequence.HasData)
                {
                    throw new InvalidDataException($"Found an unexpected tag {sequence.PeekTag()} when reading the hash algorithm");
                }

                writer.WriteNull();
                writer.PopSequence();
            }
        }

        /// <summary>
        /// Each element is copied under its own peeked tag, so the children of a sequence come out
        /// in their original order.
        /// </summary>
        private static void CopyAll(AsnReader reader, AsnWriter writer)
        {
            while (reader.HasData)
            {
                Asn1Tag tag = reader.PeekTag();
                Copy(reader, writer, tag);
            }
        }

        private static void Copy(AsnReader reader, AsnWriter writer, Asn1Tag tag)
        {
            // Universal types not listed here, such as IA5String or GeneralizedTime, reach the
            // default case and throw NotSupportedException.
            if (tag.TagClass == TagClass.Universal)
            {
                UniversalTagNumber universalTag = (UniversalTagNumber)tag.TagValue;

                switch (universalTag)
                {
                    case UniversalTagNumber.Null:
                        reader.ReadNull(tag);
                        writer.WriteNull(tag);
                        return;
                    case UniversalTagNumber.Boolean:
                        writer.WriteBoolean(reader.ReadBoolean(tag), tag);
                        return;
                    case UniversalTagNumber.Integer:
                        writer.WriteInteger(reader.ReadInteger(tag), tag);
                        return;
                    case UniversalTagNumber.UtcTime:
                        writer.WriteUtcTime(reader.ReadUtcTime(tag), tag);
                        return;
                    case UniversalTagNumber.UTF8String:
                    case UniversalTagNumber.PrintableString:
                        // Only UTF8String and PrintableString are handled; the universal tag
                        // number chooses the character encoding for both the read and the write.
                        ReadOnlySpan<char> data = reader.ReadCharacterString(universalTag, tag);
                        writer.WriteCharacterString(universalTag, data, tag);
                        return;
                    case UniversalTagNumber.Set:
                        CopySetOf(tag, reader, writer);
                        return;
                    case UniversalTagNumber.Sequence:
                        CopySequence(tag, reader, writer);
                        return;
                    case UniversalTagNumber.ObjectIdentifier:
                        ReadOnlySpan<char> oid = reader.ReadObjectIdentifier(tag);
                        writer.WriteObjectIdentifier(oid, tag);
                        return;
                    case UniversalTagNumber.OctetString:
                        Span<byte> buffer = reader.ReadOctetString(tag);
                        writer.WriteOctetString(buffer, tag);
                        return;
                    case UniversalTagNumber.BitString:
                        byte[] bitString = reader.ReadBitString(out int unusedBitCount, tag);
                        writer.WriteBitString(bitString, unusedBitCount, tag);
                        return;
                    default:
                        throw new NotSupportedException($"Tag {tag} is not supported");
                }
            }

            if (tag.TagClass == TagClass.ContextSpecific)
            {
                // Context-specific tags 0 and 3 are treated as constructed and copied like
                // sequences; every other tag number throws.
                switch (tag.TagValue)
                {
                    case 0:
                    case 3:
                        CopySequence(tag, reader, writer);
                        return;
                    default:
                        throw new NotSupportedException($"Tag {tag} is not supported");
                }
            }

            throw new NotSupportedException($"Tag {tag} is not supported");
        }

        private static void CopySequence(Asn1Tag tag, AsnReader reader, AsnWriter writer)
        {
            // The child reader covers only this element's contents, so CopyAll stops at its end
            // while the parent reader has already moved past the whole element.
            var childReader = reader.ReadSequence(tag);
            using (var scope = writer.PushSequence(tag))
            {
                CopyAll(childReader, writer);
                writer.PopSequence(tag);
            }
        }

        private static void CopySetOf(Asn1Tag tag, AsnReader reader, AsnWriter writer)
        {
            // When the writer uses DER rules the copied members are sorted as they are popped;
            // under BER they keep their input order.
            var setOfReader = reader.ReadSetOf(tag);
            using (var scope = writer.PushSetOf(tag))
            {
                CopyAll(setOfReader, writer);
                writer.PopSetOf(tag);
            }
        }
    }
}
