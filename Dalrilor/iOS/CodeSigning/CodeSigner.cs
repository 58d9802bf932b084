using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using Dalrilor.Common.IO;
using Dalrilor.Common.Licensing;
using Dalrilor.iOS.Apps;
using Dalrilor.iOS.CodeSigning.Requirements;
using Dalrilor.iOS.Mach;

namespace Dalrilor.iOS.CodeSigning
{
    /// <summary>
    /// Reads the embedded code signature of a <see cref="MachObject"/>: a super blob that holds
    /// the code directory, the requirements, the entitlements and the CMS signature, each in a
    /// slot. When signing, the blobs are replaced and <see cref="GetSignatureBlob"/> lays the
    /// super blob out again.
    /// </summary>
    public class CodeSigner : ICodeSign
    {
        private const uint SuperBlobMagic = 0xfade0cc0;
        private const uint EntitlementsMagic = 0xfade7171;
        private const uint RequirementsSlot = 2;
        private const uint EntitlementsSlot = 5;
        private const uint BlobWrapperMagic = 0xfade0b01;

        private readonly MachObject mach;
        private readonly LicenseInformation license;
        private readonly Dictionary<uint, byte[]> blobsBySlot = new Dictionary<uint, byte[]>();

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeSigner"/> class.
        /// </summary>
        /// <param name="mach">
        /// The Mach-O image whose signature to read; its header must have been read.
        /// </param>
        /// <param name="license">
        /// Information about the product license.
        /// </param>
        public CodeSigner(MachObject mach, LicenseInformation license)
            : this(null, mach, license)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeSigner"/> class.
        /// </summary>
        /// <param name="package">
        /// The app whose executable <paramref name="mach"/> is, which provides the Info.plist and
        /// the resource seal; <c>null</c> for code outside an app bundle.
        /// </param>
        /// <param name="mach">
        /// The Mach-O image whose signature to read; its header must have been read.
        /// </param>
        /// <param name="license">
        /// Information about the product license.
        /// </param>
        public CodeSigner(IIpaPackage package, MachObject mach, LicenseInformation license)
        {
            this.mach = mach ?? throw new ArgumentNullException(nameof(mach));
            this.license = license;
            this.Package = package;
        }

        /// <summary>
        /// Gets the app the signed image belongs to, or <c>null</c>.
        /// </summary>
        public IIpaPackage Package { get; }

        /// <summary>
        /// Gets the header of the super blob; set by <see cref="ReadSignature"/>.
        /// </summary>
        public SuperBlobHeader Header { get; private set; }

        /// <summary>
        /// Gets the index entries of the super blob, in file order; set by <see cref="ReadSignature"/>.
        /// </summary>
        public IList<BlobIndex> CodeSignIndices { get; } = new List<BlobIndex>();

        /// <summary>
        /// Gets the blobs of the signature by slot.
        /// </summary>
        public IDictionary<CodeSlotNumber, byte[]> CodeSignDataBySlot => this.blobsBySlot.ToDictionary(b => (CodeSlotNumber)b.Key, b => b.Value);

        /// <summary>
        /// Gets the offset up to which the image is covered by the code hashes: the start of the
        /// signature.
        /// </summary>
        internal uint CodeLimit => (uint)this.mach.CodeSignature.Value.DataOffset;

        /// <summary>
        /// Reads the blobs of the embedded signature.
        /// </summary>
        public void ReadSignature()
        {
            if (this.mach.CodeSignature == null)
            {
                throw new InvalidOperationException("The Mach-O image is not signed.");
            }

            byte[] signature = this.mach.ReadData(this.mach.CodeSignature.Value);

            if (ReadUInt32(signature, 0) != SuperBlobMagic)
            {
                throw new InvalidDataException("The code signature has a wrong magic number.");
            }

            uint count = ReadUInt32(signature, 8);
            this.blobsBySlot.Clear();
            this.Header = new SuperBlobHeader() { Magic = SuperBlobMagic, Length = ReadUInt32(signature, 4), Count = count };
            this.CodeSignIndices.Clear();

            for (int i = 0; i < count; i++)
            {
                uint slot = ReadUInt32(signature, 12 + (8 * i));
                int offset = (int)ReadUInt32(signature, 16 + (8 * i));
                this.CodeSignIndices.Add(new BlobIndex() { Type = (CodeSlotNumber)slot, Offset = (uint)offset });

                // Each blob starts with its magic number and its length, the header included.
                int length = (int)ReadUInt32(signature, offset + 4);
                byte[] blob = new byte[length];
                Array.Copy(signature, offset, blob, 0, length);
                this.blobsBySlot[slot] = blob;
            }
        }

        /// <summary>
        /// Gets the entitlements property list of the signature.
        /// </summary>
        /// <returns>
        /// The entitlements (an XML property list), or <c>null</c> if the signature has none.
        /// </returns>
        public byte[] GetEntitlements()
        {
            if (!this.blobsBySlot.TryGetValue(EntitlementsSlot, out byte[] blob))
            {
                return null;
            }

            if (ReadUInt32(blob, 0) != EntitlementsMagic)
            {
                throw new InvalidDataException("The entitlements blob has a wrong magic number.");
            }

            byte[] entitlements = new byte[blob.Length - 8];
            Array.Copy(blob, 8, entitlements, 0, entitlements.Length);
            return entitlements;
        }

        /// <summary>
        /// Gets the requirements of the signature, written in the code requirement language.
        /// </summary>
        /// <returns>
        /// The requirements; an empty set if the signature has none. Its text form is the
        /// requirements in the code requirement language, one a line.
        /// </returns>
        public RequirementSet GetRequirements()
        {
            this.blobsBySlot.TryGetValue(RequirementsSlot, out byte[] blob);
            return new RequirementSet(blob);
        }

        /// <summary>
        /// Replaces the requirements of the signature.
        /// </summary>
        /// <param name="requirements">
        /// The new requirements.
        /// </param>
        public void WriteRequirements(RequirementSet requirements)
        {
            this.blobsBySlot[RequirementsSlot] = requirements.ToArray();
        }

        /// <summary>
        /// Replaces the entitlements of the signature.
        /// </summary>
        /// <param name="entitlements">
        /// The entitlements (an XML property list).
        /// </param>
        public void WriteEntitlements(byte[] entitlements)
        {
            this.blobsBySlot[EntitlementsSlot] = Wrap(EntitlementsMagic, entitlements);
        }

        /// <summary>
        /// Gets the slots of the signature that hold a code directory.
        /// </summary>
        /// <returns>
        /// The slots, the primary code directory first.
        /// </returns>
        public IEnumerable<CodeSlotNumber> GetDirectorySlots()
        {
            return this.blobsBySlot.Keys.Where(k => k == (uint)CodeSlotNumber.CodeDirectory || (k >= (uint)CodeSlotNumber.CodeDirectory2 && k < (uint)CodeSlotNumber.CodeDirectory2 + 5)).OrderBy(k => k).Select(k => (CodeSlotNumber)k).ToArray();
        }

        /// <summary>
        /// Gets a code directory of the signature.
        /// </summary>
        /// <param name="slot">
        /// The slot of the directory.
        /// </param>
        /// <returns>
        /// The directory; <see cref="ICodeDirectory.Save"/> writes changes back into this signature.
        /// </returns>
        public ICodeDirectory GetDirectory(CodeSlotNumber slot)
        {
            return new CodeDirectory(this, slot, this.blobsBySlot[(uint)slot]);
        }

        /// <summary>
        /// Calculates the CMS signature over the primary code directory, at the current time.
        /// </summary>
        /// <param name="certificate">
        /// The signing identity; it must hold its private key.
        /// </param>
        /// <param name="chain">
        /// The certificates to embed next to the signing certificate.
        /// </param>
        /// <returns>
        /// The DER-encoded, detached CMS signature.
        /// </returns>
        public byte[] CalculateEmbeddedSignature(X509Certificate2 certificate, IEnumerable<X509Certificate2> chain)
        {
            return this.CalculateEmbeddedSignature(certificate, chain, DateTime.UtcNow);
        }

        /// <summary>
        /// Calculates the CMS signature over the primary code directory.
        /// </summary>
        /// <param name="certificate">
        /// The signing identity; it must hold its private key.
        /// </param>
        /// <param name="chain">
        /// The certificates to embed next to the signing certificate.
        /// </param>
        /// <param name="signingTime">
        /// The signing time written into the signature.
        /// </param>
        /// <returns>
        /// The DER-encoded, detached CMS signature.
        /// </returns>
        public byte[] CalculateEmbeddedSignature(X509Certificate2 certificate, IEnumerable<X509Certificate2> chain, DateTime signingTime)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException(nameof(certificate));
            }

            var cms = new SignedCms(new ContentInfo(this.blobsBySlot[(uint)CodeSlotNumber.CodeDirectory]), true);
            var signer = new CmsSigner(SubjectIdentifierType.IssuerAndSerialNumber, certificate)
            {
                DigestAlgorithm = new Oid("2.16.840.1.101.3.4.2.1"),
                IncludeOption = X509IncludeOption.EndCertOnly,
            };

            foreach (var item in chain ?? Enumerable.Empty<X509Certificate2>())
            {
                signer.Certificates.Add(item);
            }

            signer.SignedAttributes.Add(new Pkcs9SigningTime(signingTime.ToUniversalTime()));
            cms.ComputeSignature(signer, true);
            return cms.Encode();
        }

        /// <summary>
        /// Replaces the CMS signature of the signature.
        /// </summary>
        /// <param name="signature">
        /// The DER-encoded CMS signature.
        /// </param>
        public void WriteEmbeddedSignature(byte[] signature)
        {
            this.blobsBySlot[(uint)CodeSlotNumber.BlobWrapper] = Wrap(BlobWrapperMagic, signature);
        }

        /// <summary>
        /// Gets the signature as a super blob, its blobs ordered by slot.
        /// </summary>
        /// <returns>
        /// The super blob.
        /// </returns>
        public byte[] GetSignatureBlob()
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                var blobs = this.blobsBySlot.OrderBy(b => b.Key).ToArray();
                int offset = 12 + (8 * blobs.Length);
                writer.WriteBigEndian(SuperBlobMagic);
                writer.WriteBigEndian((uint)(offset + blobs.Sum(b => b.Value.Length)));
                writer.WriteBigEndian((uint)blobs.Length);

                foreach (var blob in blobs)
                {
                    writer.WriteBigEndian(blob.Key);
                    writer.WriteBigEndian((uint)offset);
                    offset += blob.Value.Length;
                }

                foreach (var blob in blobs)
                {
                    writer.Write(blob.Value);
                }

                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <inheritdoc/>
        public X509Certificate2 GetSignerCertificate(int index)
        {
            if (!this.blobsBySlot.TryGetValue((uint)CodeSlotNumber.BlobWrapper, out byte[] blob) || blob.Length <= 8)
            {
                return null;
            }

            var cms = new SignedCms();
            cms.Decode(blob.Skip(8).ToArray());

            // Walk from the signer up through the embedded issuers.
            var chain = new List<X509Certificate2>();
            var current = cms.SignerInfos.Count == 0 ? null : cms.SignerInfos[0].Certificate;

            while (current != null && !chain.Any(c => c.Thumbprint == current.Thumbprint))
            {
                chain.Add(current);
                current = cms.Certificates.Cast<X509Certificate2>().FirstOrDefault(c => c.SubjectName.Name == current.IssuerName.Name && c.Thumbprint != current.Thumbprint);
            }

            int position = index < 0 ? chain.Count + index : index;
            return position >= 0 && position < chain.Count ? chain[position] : null;
        }

        /// <summary>
        /// Gets the CMS signature of the signature.
        /// </summary>
        /// <returns>
        /// The signature, or <c>null</c> if the signature has none.
        /// </returns>
        public Org.BouncyCastle.Cms.CmsSignedData GetEmbeddedSignature()
        {
            byte[] blob = this.GetBlob(CodeSlotNumber.BlobWrapper);
            return blob == null || blob.Length <= 8 ? null : new Org.BouncyCastle.Cms.CmsSignedData(blob.Skip(8).ToArray());
        }

        /// <summary>
        /// Gets a blob of the signature.
        /// </summary>
        /// <param name="slot">
        /// The slot of the blob.
        /// </param>
        /// <returns>
        /// The blob, or <c>null</c> if the signature has none in that slot.
        /// </returns>
        internal byte[] GetBlob(CodeSlotNumber slot)
        {
            return this.blobsBySlot.TryGetValue((uint)slot, out byte[] blob) ? blob : null;
        }

        /// <summary>
        /// Replaces a blob of the signature.
        /// </summary>
        /// <param name="slot">
        /// The slot of the blob.
        /// </param>
        /// <param name="blob">
        /// The blob.
        /// </param>
        internal void SetBlob(CodeSlotNumber slot, byte[] blob)
        {
            this.blobsBySlot[(uint)slot] = blob;
        }

        /// <summary>
        /// Reads the image from its start up to an offset.
        /// </summary>
        /// <param name="limit">
        /// The offset to read to.
        /// </param>
        /// <returns>
        /// The data.
        /// </returns>
        internal byte[] ReadCode(uint limit)
        {
            return this.mach.ReadData(new LinkeditDataCommand() { DataOffset = 0, DataSize = limit });
        }

        private static byte[] Wrap(uint magic, byte[] data)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.WriteBigEndian(magic);
                writer.WriteBigEndian((uint)(data.Length + 8));
                writer.Write(data);
                writer.Flush();
                return stream.ToArray();
            }
        }

        private static uint ReadUInt32(byte[] data, int offset)
        {
            if (offset < 0 || offset + 4 > data.Length)
            {
                throw new InvalidDataException("The code signature ends early.");
            }

            return ((uint)data[offset] << 24) | ((uint)data[offset + 1] << 16) | ((uint)data[offset + 2] << 8) | data[offset + 3];
        }
    }
}
