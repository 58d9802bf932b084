using System;
using System.Collections.Generic;
using System.IO;
using Dalrilor.Common.Licensing;
using Dalrilor.iOS.CodeSigning.Requirements;
using Dalrilor.iOS.Mach;

namespace Dalrilor.iOS.CodeSigning
{
    /// <summary>
    /// Reads the embedded code signature of a <see cref="MachObject"/>: a super blob that holds
    /// the code directory, the requirements, the entitlements and the CMS signature, each in a
    /// slot.
    /// </summary>
    public class CodeSigner
    {
        private const uint SuperBlobMagic = 0xfade0cc0;
        private const uint EntitlementsMagic = 0xfade7171;
        private const uint RequirementsSlot = 2;
        private const uint EntitlementsSlot = 5;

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
        {
            this.mach = mach ?? throw new ArgumentNullException(nameof(mach));
            this.license = license;
        }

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

            for (int i = 0; i < count; i++)
            {
                uint slot = ReadUInt32(signature, 12 + (8 * i));
                int offset = (int)ReadUInt32(signature, 16 + (8 * i));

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
        /// The requirements, one a line; empty if the signature has none.
        /// </returns>
        public string GetRequirements()
        {
            if (!this.blobsBySlot.TryGetValue(RequirementsSlot, out byte[] blob))
            {
                return string.Empty;
            }

            return RequirementsFormatter.Format(blob);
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
