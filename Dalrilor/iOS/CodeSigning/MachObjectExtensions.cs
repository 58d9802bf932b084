using Dalrilor.iOS.Apps;
using Dalrilor.iOS.Mach;
using Dalrilor.Common.Licensing;
using System;
using Dalrilor.Common.Zip;


namespace Dalrilor.iOS.CodeSigning
{
    /// <summary>
    /// Provides helper methods which allow you to read code signing information directly
    /// from <see cref="MachObject"/> or <see cref="IIpaPackage"/> objects.
    /// </summary>
    public static class MachObjectExtensions
    {
        /// <summary>
        /// Gets the entitlements information from an <see cref="IIpaPackage"/>. This method extracts
        /// the application executable from <c>ipa</c>, extracts the code signing information from
        /// that file and returns the entitlements.
        /// </summary>
        /// <param name="ipa">
        /// A <see cref="IIpaPackage"/> object which represents the iOS application from which to read
        /// the entitlements information.
        /// </param>
        /// <param name="license">
        /// Information about the product license.
        /// </param>
        /// <returns>
        /// A byte array which contains the application entitlements. The format of the data
        /// is unknown, and has to be processed by applications yet to be written (yielding yet
        /// another byte array).
        /// 
        /// This is likely a binary version of the .entitlements file that Xamarin generates, whch
        /// in turn is a XML file describing the entitlements that need to be associated with a
        /// mach binary. See the "About Entitlements" section of https://developer.apple.com/documentation/security/code_signing_services/validating_a_running_program to
        /// learn about entitlements and https://developer.apple.com/library/ios/technotes/tn2315/_index.html
        /// for a list of known entitlement types.
        /// </returns>
        public static byte[] GetEntitlements(this IIpaPackage ipa, LicenseInformation license)
        {
            if (ipa == null)
            {
                throw new ArgumentNullException(nameof(ipa));
            }

            // Only the first architecture of a fat executable is read, so entitlements in other
            // slices are not returned.
            using (var executable = ipa.OpenExecutable(EntryOpenOptions.LoadData))
            {
                byte[] entitlements = null;
                // The lambda writes into the captured local. The result stays null if the first
                // slice has no code signature.
                MachFatObject.ApplyOnFirstMach(executable, (arch, mach) => entitlements = mach.GetEntitlements(license));
                return entitlements;
            }
        }

        /// <summary>
        /// Gets the entitlements information from a <see cref="MachObject"/>.
        /// </summary>
        /// <param name="mach">
        /// The mach for which to get the entitlements information.
        /// </param>
        /// <param name="license">
        /// Information about the product license.
        /// </param>
        /// <returns>
        /// A byte array which contains the application entitlements. The format of the data
        /// is unknown, and has to be processed by applications yet to be written (yielding yet
        /// another byte array).
        /// 
        /// This is likely a dump of the .entitlements file that Xamarin generates, which in turn
        /// is a XML file describing the entitlements that need to be associated with a mach
        /// binary. See https://developer.apple.com/library/ios/technotes/tn2243/_index.html and
        /// https://developer.apple.com/library/ios/technotes/tn2315/_index.html
        /// </returns>
        public static byte[] GetEntitlements(this MachObject mach, LicenseInformation license)
        {
            if (mach == null)
            {
                throw new ArgumentNullException(nameof(mach));
            }

            // The header must be read before CodeSignature can be tested.
            mach.ReadHeader();

            // An unsigned binary yields null rather than an exception.
            if (!mach.CodeSignature.HasValue)
            {
                return null;
            }

            CodeSigner signer = new CodeSigner(mach, license);
            signer.ReadSignature();

            return signer.GetEntitlements();
        }

        /// <summary>
        /// Gets the code signing requirements from an <see cref="IIpaPackage"/>. This method extracts
        /// the application executable from <c>ipa</c>, extracts the code signing information from
        /// that file and returns the code signing requirements.
        /// </summary>
        /// <param name="ipa">
        /// A <see cref="IIpaPackage"/> object which represents the iOS application from which to read
        /// the code signing requirements.
        /// </param>
        /// <param name="license">
        /// Information about the product license.
        /// </param>
        /// <returns>
        /// A <see cref="string"/> which contains the code signing requirements. The format of the data
        /// is documented at https://developer.apple.com/library/ios/documentation/Security/Conceptual/CodeSigningGuide/RequirementLang/RequirementLang.html.
        /// </returns>
        public static string GetRequirements(this IIpaPackage ipa, LicenseInformation license)
        {
            if (ipa == null)
            {
                throw new ArgumentNullException(nameof(ipa));
            }

            using (var executable = ipa.OpenExecutable(EntryOpenOptions.LoadData))
            {
                string requirements = null;
                // As with entitlements, only the first architecture is consulted. The result is
                // null when it is unsigned.
                MachFatObject.ApplyOnFirstMach(executable, (arch, mach) => requirements = mach.GetRequirements(license));
                return requirements;
            }
        }

        /// <summary>
        /// Gets the code signing requirements from a <see cref="MachObject"/>.
        /// </summary>
        /// <param name="mach">
        /// The mach for which to get the code signing requirements.
        /// </param>
        /// <param name="license">
        /// Information about the product license.
        /// </param>
        /// <returns>
        /// A <see cref="string"/> which contains the code signing requirements. The format of the data
        /// is documented at https://developer.apple.com/library/ios/documentation/Security/Conceptual/CodeSigningGuide/RequirementLang/RequirementLang.html.
        /// </returns>
        public static string GetRequirements(this MachObject mach, LicenseInformation license)
        {
            if (mach == null)
            {
                throw new ArgumentNullException(nameof(mach));
            }

            // The header must be read before CodeSignature can be tested.
            mach.ReadHeader();

            if (!mach.CodeSignature.HasValue)
            {
                // An unsigned binary yields null rather than an exception.
                return null;
            }

            CodeSigner signer = new CodeSigner(mach, license);
            signer.ReadSignature();

            // The requirement set is returned in its text form.
            return signer.GetRequirements().ToString();
        }
    }
}
