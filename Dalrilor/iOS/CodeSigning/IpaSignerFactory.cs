using Dalrilor.Common.Licensing;
using Dalrilor.iOS.Apps;

namespace Dalrilor.iOS.CodeSigning
{
    /// <summary>
    /// Creates instances of objects which implement the <see cref="IIpaSigner"/> interface.
    /// </summary>
    public class IpaSignerFactory
    {
        /// <summary>
        /// Creates an object which implements the <see cref="IIpaSigner"/> interface to sign
        /// and IPA package file.
        /// </summary>
        /// <param name="settings">
        /// The settings which define how to sign the package file, including the provisioning profile to use.
        /// </param>
        /// <param name="license">
        /// The license to embed into the package.
        /// </param>
        /// <returns>
        /// An object which implements the <see cref="IIpaSigner"/> interface which can compare two packages.
        /// </returns>
        public virtual IIpaSigner Create(CodeSignSettings settings, LicenseInformation? license)
        {
            // A new signer is built on every call and nothing is cached; the method is virtual so
            // the factory can be overridden to supply another IIpaSigner.
            return new IpaSigner(settings, license);
        }
    }
}
