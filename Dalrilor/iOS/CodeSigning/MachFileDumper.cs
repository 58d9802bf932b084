/*
 * Turns a Mach-O binary into indented text: the fat header's architectures when present, then each
 * slice's header and load commands, optionally segment sections, and the embedded code signature
 * blobs. The constructor checks the license, records the fat wrapper if there is one, and collects
 * the slices. `Dump()` then walks them and writes to `Output`. The static `Dump` overloads build
 * an in-memory writer, run an instance, and return the text. Structs are printed by reflecting
 * over their fields, and signature blobs are read through `CodeSigner`, hashed, decoded by slot
 * type and hex dumped.
 */
using Dalrilor.iOS.Mach;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Dalrilor.Common.Crypto;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Asn1;
using Attribute = Org.BouncyCastle.Asn1.Cms.Attribute;
using Org.BouncyCastle.Asn1.Cms;
using Dalrilor.Common;
using Dalrilor.Common.Licensing;
using Dalrilor.Primitives;
using X509Certificate = System.Security.Cryptography.X509Certificates.X509Certificate;

namespace Dalrilor.iOS.CodeSigning
{
    /// <summary>
    /// Dumps the contents of a mach file (a compiled binary) to a text file.
    /// </summary>
    public class MachFileDumper
    {
        /// <summary>
        /// Kept so `DumpSignature` can hand the same license to every `CodeSigner` it creates.
        /// </summary>
        private LicenseInformation license;

        /// <summary>
        /// Initializes a new instance of the <see cref="MachFileDumper"/> class.
        /// </summary>
        /// <param name="machFile">
        /// The path to the mach file whose contents to dump.
        /// </param>
        /// <param name="output">
        /// A <see cref="TextWriter"/> to which to dump the information.
        /// </param>
        /// <param name="license">
        /// Information about the license.
        /// </param>
        public MachFileDumper(Stream machFile, TextWriter output, LicenseInformation license)
        {
            if (license == null)
            {
                throw new ArgumentNullException(nameof(license));
            }

            // The license check runs before the stream and writer are validated.
            license.EnsureLicensed(ApplicationType.DevelopmentTools, DeviceType.All);

            if (machFile == null)
            {
                throw new ArgumentNullException(nameof(machFile));
            }

            if (output == null)
            {
                throw new ArgumentNullException(nameof(output));
            }

            // `MachFatObject` is set only for fat binaries. `Dump()` treats a null value as "no
            // fat header to print".
            if (MachFatObject.IsMachFatObject(machFile))
            {
                this.MachFatObject = new MachFatObject(machFile);
            }

            // The identity selector makes `ApplyOnMachs` return the `MachObject` of each slice it
            // visits. It is called for thin and fat files alike, and the result is stored in
            // `Machs`.
            this.Machs = MachFatObject.ApplyOnMachs<MachObject>(machFile, (arch, mo) => mo);
            this.Output = output;
            this.license = license;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to include information about
        /// MACH sections.
        /// </summary>
        public bool IncludeSections { get; set; }

        /// <summary>
        /// Gets the <see cref="MachFatObject"/> represented by the file.
        /// </summary>
        private MachFatObject MachFatObject { get; set; }

        /// <summary>
        /// Gets the list of <see cref="MachObject"/>s in the binary.
        /// </summary>
        private IList<MachObject> Machs { get; set; }

        /// <summary>
        /// Gets the <see cref="TextWriter"/> to which to dump the text.
        /// </summary>
        private TextWriter Output { get; set; }

        /// <summary>
        /// Dumps information about a MACH file.
        /// </summary>
        /// <param name="path">
        /// The path of the mach file.
        /// </param>
        /// <returns>
        /// A <see cref="string"/> that represents the contents of the target file.
        /// </returns>
        public static string Dump(string path, LicenseInformation license)
        {
            // The file stays open only while the static `Dump` builds the whole string. It is
            // closed once the text has been returned.
            using (Stream stream = File.OpenRead(path))
            {
                return Dump(stream, license);
            }
        }

        /// <summary>
        /// Dumps information about a MACH file.
        /// </summary>
        /// <param name="stream">
        /// A <see cref="Stream"/> which represents the MACH file to dump.
        /// </param>
        /// <returns>
        /// A <see cref="string"/> that represents the contents of the target file.
        /// </returns>
        public static string Dump(Stream stream, LicenseInformation license)
        {
            // Everything the instance writes goes into `sb`, so the returned string is the
            // complete dump.
            StringBuilder sb = new StringBuilder();
            StringWriter output = new StringWriter(sb);

            MachFileDumper dumper = new MachFileDumper(stream, output, license);
            dumper.Dump();

            return sb.ToString();
        }

        /// <summary>
        /// Dumps information about a MACH file.
        /// </summary>
        public void Dump()
        {
            // The fat header comes first, one architecture per block at indent 1, each block
            // followed by a blank line.
            if (this.MachFatObject != null)
            {
                this.Output.WriteLine("Fat MACH Header:");
                foreach (ICpuArchitecture architecture in this.MachFatObject.Architectures)
                {
                    this.DumpStruct(architecture, 1);
                    this.Output.WriteLine();
                }
            }

            foreach (MachObject mach in this.Machs)
            {
                this.Dump(mach);
            }
        }

        /// <summary>
        /// `ReadHeader` must run before `Header`, `Commands` and `CodeSignature` are used, because
        /// they are read from the parsed header.
        /// </summary>
        internal void Dump(MachObject mach)
        {
            mach.ReadHeader();

            this.Output.WriteLine("Header: ");
            this.DumpStruct(mach.Header, 1);

            this.Output.WriteLine("Commands: ");
            foreach (ICommand command in mach.Commands)
            {
                this.Output.Write("\t");
                this.Output.WriteLine(command.GetType().Name);
                this.DumpStruct(command, 2);

                // Sections are listed only for segment commands and only when `IncludeSections` is
                // true. They go straight to `DumpStructInner` at indent 4, skipping the
                // `DylibCommandExt` handling in `DumpStruct`.
                if (command is SegmentCommand)
                {
                    if (this.IncludeSections)
                    {
                        this.Output.WriteLine("\t\tSections:");
                        ISection[] sections = mach.GetSections((SegmentCommand)command).ToArray();

                        foreach (ISection section in sections)
                        {
                            this.Output.WriteLine("\t\t\tSection");
                            this.DumpStructInner(section, 4);
                        }
                    }
                }
            }

            // The signature part is written only when the load commands point at a code signature.
            if (mach.CodeSignature.HasValue)
            {
                this.DumpSignature(mach);
            }
        }

        /// <summary>
        /// Reads the signature with a new `CodeSigner`, prints its header, then lists the whole
        /// index table before the blob contents. The second loop therefore repeats the same
        /// indices, this time with each blob's data.
        /// </summary>
        private void DumpSignature(MachObject mach)
        {
            this.Output.WriteLine("Signature: ");
            CodeSigner signer = new CodeSigner(mach, this.license);
            signer.ReadSignature();

            this.DumpStruct(signer.Header, 1);

            for (int i = 0; i < signer.CodeSignIndices.Count; i++)
            {
                this.Output.Write("\t");
                this.Output.WriteLine("Blob index {0}", i);
                this.DumpStruct(signer.CodeSignIndices[i], 2);
            }

            // The SHA-1 value is only a display fingerprint of each blob's raw bytes, printed as
            // base64. It is not compared with anything.
            SHA1 sha1 = SHA1.Create();
            for (int i = 0; i < signer.CodeSignIndices.Count; i++)
            {
                this.Output.Write("\t");
                this.Output.WriteLine("Blob {0}", i);
                // Blob bytes are found by slot type, so two index entries with the same type would
                // show the same data.
                byte[] data = signer.CodeSignDataBySlot[signer.CodeSignIndices[i].Type];
                byte[] hash = sha1.ComputeHash(data);

                this.Output.WriteLine("\tHash: {0}", Convert.ToBase64String(hash));
                this.Output.WriteLine("\tLength: 0x{0:X}", data.Length);

                switch (signer.CodeSignIndices[i].Type)
                {
                    case CodeSlotNumber.CodeDirectory:
                    case CodeSlotNumber.CodeDirectory2:
                        ICodeDirectory cd = signer.GetDirectory(signer.CodeSignIndices[i].Type);
                        this.DumpStruct(cd.Header, 2);
                        this.Output.WriteLine("\t\tTeam Identifier: {0}", cd.TeamIdentifier);
                        this.Output.WriteLine("\t\tApplication Identifier: {0}", cd.AppIdentifier);

                        // Special slots are printed from `SpecialSlotCount` down to 1 with a
                        // leading minus sign. For example, a count of 3 prints -3, -2, -1, and
                        // each number is cast to `CodeSlotNumber` for its label.
                        for (int s = (int)cd.Header.SpecialSlotCount; s > 0; s--)
                        {
                            CodeSlotNumber slot = (CodeSlotNumber)s;
                            this.Output.WriteLine("\t\tHash -{0,-4} ({1,-10}) : {2}", s, slot, Convert.ToBase64String(cd.ExtractHash(slot)));
                        }

                        // Code hashes are indexed from 0 to `ApplicationSlotCount` - 1, and each
                        // is labelled "binary".
                        for (int s = 0; s < cd.ApplicationSlotCount; s++)
                        {
                            this.Output.WriteLine("\t\tHash  {0,-4} ({1,-10}) : {2}", s, "binary", Convert.ToBase64String(cd.ExtractApplicationHash(s)));
                        }

                        break;

                    case CodeSlotNumber.RequirementsSlot:
                        // When `GetRequirements` returns null, nothing beyond the hash and length
                        // is printed for this blob.
                        var requirements = signer.GetRequirements();
                        if (requirements != null)
                        {
                            this.Output.WriteLine(requirements.ToString());
                        }

                        break;

                    case CodeSlotNumber.EntitlementSlot:
                        // The entitlement bytes are read as text and printed line by line at
                        // indent 2. Reading stops at the end of the data, where `Peek` returns -1,
                        // or at a NUL character, where `Peek` returns 0.
                        using (MemoryStream stream = new MemoryStream(signer.GetEntitlements()))
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            while (reader.Peek() > 0)
                            {
                                this.Output.Write("\t\t");
                                this.Output.WriteLine(reader.ReadLine());
                            }

                            // Leaving the `using` blocks through `break` still disposes the reader
                            // and the stream.
                            break;
                        }

                    case CodeSlotNumber.BlobWrapper:

                        // The wrapper blob holds the CMS signature. A null result skips all
                        // certificate and signer output.
                        CmsSignedData signedData = signer.GetEmbeddedSignature();

                        if (signedData != null)
                        {
                            // `GetMatches(null)` returns every certificate in the store, so all
                            // embedded certificates are listed.
                            var embeddedCertificates = signedData.GetCertificates("Collection").GetMatches(null);
                            var certificates = new System.Collections.ObjectModel.Collection<X509Certificate2>();

                            foreach (Org.BouncyCastle.X509.X509Certificate embeddedCertificate in embeddedCertificates)
                            {
                                this.Output.WriteLine("\t\tEmbedded certificate name: {0}", embeddedCertificate.SubjectDN);
                                this.Output.WriteLine("\t\t\tValid until: {0}", embeddedCertificate.NotAfter);
                                this.Output.WriteLine("\t\t\tSerial Number: {0}", embeddedCertificate.SerialNumber);
                                // Converting to `X509Certificate2` supplies the thumbprint, which
                                // the BouncyCastle certificate object does not print here.
                                var dotNetCertificate = embeddedCertificate.ToX509Certificate2();
                                certificates.Add(dotNetCertificate);
                                this.Output.WriteLine("\t\t\tThumbprint: {0}", dotNetCertificate.Thumbprint);
                                this.Output.WriteLine("\t\t\tIssuer: {0}", embeddedCertificate.IssuerDN);
                            }

                            foreach (SignerInformation signerInfo in signedData.GetSignerInfos().GetSigners().OfType<SignerInformation>())
                            {
                                // The signer's certificate is taken from `SignerID` when it is
                                // present. Otherwise it is looked up among the embedded
                                // certificates by serial number, and `SingleOrDefault` throws if
                                // two certificates share that serial number.
                                var certificate = signerInfo.SignerID.Certificate != null ? signerInfo.SignerID.Certificate :
                                    embeddedCertificates.OfType<Org.BouncyCastle.X509.X509Certificate>().SingleOrDefault(c => c.SerialNumber.Equals(signerInfo.SignerID.SerialNumber));
                                var dotNetCertificate = certificate.ToX509Certificate2();

                                // The signer's name, validity window and issuer are printed only
                                // when a certificate was found.
                                if (certificate != null)
                                {
                                    this.Output.WriteLine("\t\tSigned by: {0}", certificate.SubjectDN);
                                    this.Output.WriteLine("\t\t\tValid from {0} to {1}", certificate.NotBefore, certificate.NotAfter);
                                    this.Output.WriteLine("\t\t\tIssuer: {0}", certificate.IssuerDN);
                                }

                                // Reflection reads the non-public static `digestAlgs` and
                                // `encryptionAlgs` dictionaries of BouncyCastle's
                                // `CmsSignedHelper`. They are indexed by the signer's OID strings
                                // to get readable algorithm names. If either field is absent,
                                // `GetField` returns null and the `GetValue` call throws.
                                Type helperType = typeof(CmsSignedData).GetTypeInfo().Assembly.GetType("Org.BouncyCastle.Cms.CmsSignedHelper");
                                IDictionary digestAlgorithmDictionary = (IDictionary)helperType.GetField("digestAlgs", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                                IDictionary encryptionAlgorithmDictionary = (IDictionary)helperType.GetField("encryptionAlgs", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                                string digestAlgorithm = (string)digestAlgorithmDictionary[signerInfo.DigestAlgOid];
                                string signatureAlgorithm = (string)encryptionAlgorithmDictionary[signerInfo.EncryptionAlgOid];
                                // `Verify` runs before `GetContentDigest` because BouncyCastle
                                // computes the content digest during verification.
                                signerInfo.Verify(certificate, true);
                                this.Output.WriteLine("\t\t\tDigest algorithm: {0} ({1})", digestAlgorithm, signerInfo.DigestAlgOid);
                                this.Output.WriteLine("\t\t\tContent digest: {0}", Convert.ToBase64String(signerInfo.GetContentDigest()));
                                this.Output.WriteLine("\t\t\tEncryption algorithm: {0} ({1})", signatureAlgorithm, signerInfo.EncryptionAlgOid);

                                // Keys may arrive as `Oid`, `DerObjectIdentifier` or `string`.
                                // Each form is tried in turn to print the attribute's name.
                                IDictionary attributes = signerInfo.SignedAttributes.ToDictionary();

                                foreach (object key in attributes.Keys)
                                {
                                    Oid oid = key as Oid;
                                    DerObjectIdentifier doid = key as DerObjectIdentifier;
                                    string doidString = key as string;
                                    Attribute attribute = (Attribute)attributes[key];

                                    if (oid != null)
                                    {
                                        this.Output.WriteLine("\t\t\tSigned Attribute {0}", oid.FriendlyName);
                                    }
                                    else if (doid != null)
                                    {
                                        this.Output.WriteLine("\t\t\tSigned Attribute {0}", doid.Id);
                                    }
                                    else
                                    {
                                        this.Output.WriteLine("\t\t\tSigned Attribute {0}", doidString);
                                    }

                                    foreach (object value in attribute.AttrValues)
                                    {
                                        // Values are decoded by attribute type. A signing time
                                        // prints as its time string,
                                        // `AppleOid.CodeDirectory2Signature` octets are decoded as
                                        // UTF-8 and printed line by line, and any other value
                                        // prints through `ToString`.
                                        if (CmsAttributes.SigningTime.Equals(attribute.AttrType))
                                        {
                                            this.Output.WriteLine("\t\t\t{0}", Time.GetInstance(value).TimeString);
                                        }
                                        else if (AppleOid.CodeDirectory2Signature.Equals(attribute.AttrType))
                                        {
                                            DerOctetString octetString = (DerOctetString)value;
                                            using (StringReader reader = new StringReader(Encoding.UTF8.GetString(octetString.GetOctets())))
                                            {
                                                while (reader.Peek() > 0)
                                                {
                                                    this.Output.WriteLine("\t\t\t{0}", reader.ReadLine());
                                                }
                                            }
                                        }
                                        else
                                        {
                                            this.Output.WriteLine("\t\t\t{0}", value);
                                        }
                                    }
                                }
                            }
                        }

                        break;

                    default:
                        // An unknown blob type only produces a warning. Its hash, length and hex
                        // dump are still written.
                        this.Output.WriteLine(string.Format("Warning: Unknown blob type {0} encountered", signer.CodeSignIndices[i].Type));
                        break;
                }

                this.Output.WriteLine("\tHexDump:");

                // Blobs larger than 10240 bytes get the "HexDump:" heading but no byte lines.
                if (data.Length <= 10240)
                {
                    this.HexDump(data, 2);
                }
            }
        }

        /// <summary>
        /// `DylibCommandExt` wraps a plain struct plus a name. The wrapped struct's fields are
        /// printed first, then the name, at the same indent.
        /// </summary>
        private void DumpStruct(object value, int indent)
        {
            if (value is DylibCommandExt dcx)
            {
                this.DumpStructInner(dcx.Value, indent);

                for (int i = 0; i < indent; i++)
                {
                    this.Output.Write("\t");
                }

                this.Output.WriteLine("Name: {0}", dcx.Name);
            }
            else
            {
                this.DumpStructInner(value, indent);
            }
        }

        private void DumpStructInner(object value, int indent)
        {
            // Prints every instance field, public or not, one per line, without recursing into
            // nested objects. Enum fields show a padded hex value and their name, for example an
            // `int`-based enum with value 2 named `Foo` prints "0x00000002 (Foo)". Strings print
            // as is, and integers print in hex, so 4096 becomes 0x1000.
            foreach (FieldInfo field in value.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                object fieldValue = field.GetValue(value);

                for (int i = 0; i < indent; i++)
                {
                    this.Output.Write("\t");
                }

                if (field.FieldType.GetTypeInfo().IsEnum)
                {
                    this.Output.WriteLine(string.Format("{0}: 0x{1:X} ({2})", field.Name, fieldValue, fieldValue));
                }
                else if (field.FieldType == typeof(string))
                {
                    this.Output.WriteLine(string.Format("{0}: {1}", field.Name, (string)fieldValue));
                }
                else
                {
                    this.Output.WriteLine(string.Format("{0}: 0x{1:X}", field.Name, fieldValue));
                }
            }
        }

        /// <summary>
        /// Splits the bytes into 16-byte lines. Each line starts with its offset as a six-digit
        /// decimal number, followed by the bytes as two-digit hex values. For example, 20 bytes
        /// give "000000:" with 16 bytes and "000016:" with 4 bytes.
        /// </summary>
        private void HexDump(byte[] data, int indent)
        {
            string prefix = string.Empty;
            for (int i = 0; i < indent; i++)
            {
                prefix = prefix + '\t';
            }

            int bytesPerLine = 16;

            // Every line ends with a newline and `WriteLine` adds one more, so a blank line
            // follows the dump. Empty data yields an empty string, so only that single newline is
            // written.
            string result = data.Select((c, i) => new { Char = c, Chunk = i / bytesPerLine })
                .GroupBy(c => c.Chunk)
                .Select(g => g.Select(c => string.Format("{0:X2} ", c.Char)).Aggregate((s, i) => s + i))
                .Select((s, i) => string.Format("{2}{0:d6}: {1}", i * bytesPerLine, s, prefix))
                .Aggregate(string.Empty, (s, i) => s + i + Environment.NewLine);

            this.Output.WriteLine(result);
        }
    }
}
