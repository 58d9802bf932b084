using Dalrilor.Common.Android;
using Dalrilor.Automation.Calabash;
using System.IO;
using Org.BouncyCastle.X509;
using System.Security.Cryptography.X509Certificates;

namespace Dalrilor.Automation.Calabash.Android
{
    /// <summary>
    /// Provides access to the default (debug) Android keystore.
    /// </summary>
    public static class DefaultKeystore
    {
        /// <summary>
        /// Gets the SHA-1 thumprint of the default certificate in the <see cref="DefaultKeystore"/>.
        /// </summary>
        public static string DefaultCertificateFingerpint
        {
            get
            {
                // Each read reopens the keystore. The thumbprint is that of the first certificate
                // in the androiddebugkey chain.
                return DefaultKeystore.Open().PrivateKeys["androiddebugkey"].Chain[0].Thumbprint;
            }
        }

        /// <summary>
        /// Opens the default Android keystore.
        /// </summary>
        /// <returns>The default Android keystore.</returns>
        public static Keystore Open()
        {
            // The resource stream is disposed on return, so Keystore.Open must read everything it
            // needs before then.
            using (Stream stream = EmbeddedResources.DefaultKeystore)
            {
                return Keystore.Open(stream, "android");
            }
        }
    }
}
