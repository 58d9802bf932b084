using System.Security.Cryptography.X509Certificates;

namespace Dalrilor.Common.Crypto
{
    /// <summary>
    /// Helpers for PKCS files.
    /// </summary>
    public static class PkcsUtilities
    {
        /// <summary>
        /// Opens a PKCS#12 (.p12) file and returns its certificate with the private key.
        /// </summary>
        /// <param name="path">The path of the file.</param>
        /// <param name="password">The password of the file.</param>
        /// <returns>The certificate, with its private key.</returns>
        public static X509Certificate2 OpenPkcs12(string path, string password)
        {
            return new X509Certificate2(path, password, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.EphemeralKeySet);
        }
    }
}
