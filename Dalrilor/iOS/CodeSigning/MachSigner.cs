/*
 * Re-signs one Mach-O object in place for a provisioning profile and certificate, in two passes
 * that each build a fresh CodeSigner from the object's current contents and read its existing
 * signature. Pass1Sign rewrites the entitlements from the profile, refreshes special-slot hashes
 * and the team identifier in every code directory, signs, then rewrites the requirements and their
 * slot hash. Pass2Sign recomputes the application hashes in every directory and signs again,
 * optionally with a fixed signing time. Both passes finish by re-reading the header and replacing
 * the code signature command's data with the new blob.
 */
using Dalrilor.Common.Licensing;
using Dalrilor.iOS.Apps;
using Dalrilor.iOS.Mach;
using System;
using System.Linq;
using System.Security.Cryptography;

namespace Dalrilor.iOS.CodeSigning
{
    internal class MachSigner
    {
        /// <summary>
        /// Forwarded to each CodeSigner the passes create.
        /// </summary>
        private LicenseInformation? license;

        public MachSigner(CodeSignSettings settings, LicenseInformation? license)
            : this(settings, null, license)
        {
        }

        public MachSigner(CodeSignSettings settings, IIpaPackage? package, LicenseInformation? license)
            : this(settings, package, false, license)
        { }

        /// <summary>
        /// Settings must not be null; package and license may be null, and the shorter constructors
        /// supply a null package and a false skip flag.
        /// </summary>
        public MachSigner(CodeSignSettings settings, IIpaPackage? package, bool skipEntitlementsAndApplicationSlot, LicenseInformation? license)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            this.SkipEntitlementsAndApplicationSlot = skipEntitlementsAndApplicationSlot;
            this.Settings = settings;
            this.Package = package;
            this.license = license;
        }

        /// <summary>
        /// When true, Pass1Sign leaves entitlements alone if the object carries none or an empty
        /// set; when false they are always rewritten from the profile.
        /// </summary>
        public bool SkipEntitlementsAndApplicationSlot { get; private set; }

        /// <summary>
        /// Gets the settings which are used in the code signing process.
        /// </summary>
        public CodeSignSettings Settings { get; protected set; }

        /// <summary>
        /// Gets the package the signs the binary, that is used in the signature. In case the file signed
        /// is not a package, such as a <c>libdylib.a</c> file, this value is <c>null</c>.
        /// </summary>
        public IIpaPackage? Package { get; protected set; }

        internal void Pass1Sign(MachObject macho)
        {
            macho.ReadHeader();
            CodeSignEventSource.Instance.Pass1Sign(macho.Header!.CpuType, macho.Header.CpuSubType);
            CodeSigner codeSigner = new CodeSigner(this.Package, macho, license);
            codeSigner.ReadSignature();

            CodeSignEventSource.Instance.UpdatingEntitlements();
            var entitlements = codeSigner.GetEntitlements();
            // Entitlements are skipped only when the flag is set and the current entitlements are
            // null or empty: flag false with null entitlements still updates, and flag true with a
            // non-empty array also updates.
            if (!this.SkipEntitlementsAndApplicationSlot || (entitlements != null && entitlements.Length != 0))
            {
                entitlements = EntitlementsUpdater.UpdateEntitlementsWithProvisioningProfile(entitlements, this.Settings.ProvisioningProfile);
                codeSigner.WriteEntitlements(entitlements);
            }
            else
            {
                CodeSignEventSource.Instance.EntitlementsSkippedEmpty();
            }

            CodeSignEventSource.Instance.UpdatingCodeDirectory();
            foreach (var slot in codeSigner.GetDirectorySlots())
            {
                var directory = codeSigner.GetDirectory(slot);

                // For application signatures, write the info.plist and empty resources
                // directory hashes.
                if (this.Package != null)
                {
                    directory.WriteHash(CodeSlotNumber.ResourceDirSlot);
                    directory.WriteHash(CodeSlotNumber.InfoSlot);
                }

                // A directory holds an entitlement hash only if it reserves at least as many
                // special slots as the entitlement slot's number; smaller directories are left
                // without one.
                if (directory.Header.SpecialSlotCount >= (uint)CodeSlotNumber.EntitlementSlot)
                {
                    // In case the entitlements slot has changed, we need to update it's hash.
                    directory.ClearSlot(CodeSlotNumber.EntitlementSlot);
                    directory.WriteHash(CodeSlotNumber.EntitlementSlot);
                }

                // First throws InvalidOperationException when the profile lists no team
                // identifier; any further identifiers are ignored.
                directory.TeamIdentifier = this.Settings.ProvisioningProfile.TeamIdentifier.First();
                directory.Save();
            }

            CodeSignEventSource.Instance.SigningCodeDirectory();
            var embeddedSignature = codeSigner.CalculateEmbeddedSignature(this.Settings.Certificate, this.Settings.CertificateChain);
            codeSigner.WriteEmbeddedSignature(embeddedSignature);

            CodeSignEventSource.Instance.UpdatingRequirements();
            var requirements = codeSigner.GetRequirements();
            // An object with no requirements blob skips this step, so its directories'
            // requirements slot hashes stay as they were.
            if (requirements != null)
            {
                requirements.Fix(codeSigner);
                codeSigner.WriteRequirements(requirements);

                foreach (var slot in codeSigner.GetDirectorySlots())
                {
                    var directory = codeSigner.GetDirectory(slot);
                    directory.WriteHash(CodeSlotNumber.RequirementsSlot);
                    directory.Save();
                }
            }

            CodeSignEventSource.Instance.WritingSignatureBlob();
            // The header is re-read so CodeSignature refers to the object's current signature
            // command before its data is replaced with the blob built above.
            macho.ReadHeader();
            macho.ReplaceDataCommandData<LinkeditDataCommand>(macho.CodeSignature!.Value, macho.CodeSignature!.Value, codeSigner.GetSignatureBlob());
        }

        internal void Pass2Sign(MachObject macho)
        {
            macho.ReadHeader();
            CodeSignEventSource.Instance.Pass2Sign(macho.Header!.CpuType, macho.Header.CpuSubType);

            CodeSignEventSource.Instance.UpdatingCodeDirectory();
            CodeSigner codeSigner = new CodeSigner(this.Package, macho, license);
            codeSigner.ReadSignature();
            foreach (var slot in codeSigner.GetDirectorySlots())
            {
                var directory = codeSigner.GetDirectory(slot);
                // This pass changes only the application hashes; entitlements, special slots, team
                // identifier and requirements stay as Pass1Sign or the input left them.
                directory.WriteApplicationHashes();
                directory.Save();
            }

            CodeSignEventSource.Instance.SigningCodeDirectory();
            byte[]? embeddedSignature = null;

            // With no SigningTime the overload without a time is used; otherwise the configured
            // time is passed to the signature calculation.
            if (!this.Settings.SigningTime.HasValue)
            {
                embeddedSignature = codeSigner.CalculateEmbeddedSignature(this.Settings.Certificate, this.Settings.CertificateChain);
            }
            else
            {
                embeddedSignature = codeSigner.CalculateEmbeddedSignature(this.Settings.Certificate, this.Settings.CertificateChain, this.Settings.SigningTime.Value);
            }

            codeSigner.WriteEmbeddedSignature(embeddedSignature);

            CodeSignEventSource.Instance.WritingSignatureBlob();
            macho.ReadHeader();
            macho.ReplaceDataCommandData<LinkeditDataCommand>(macho.CodeSignature!.Value, macho.CodeSignature!.Value, codeSigner.GetSignatureBlob());
        }
    }
}
