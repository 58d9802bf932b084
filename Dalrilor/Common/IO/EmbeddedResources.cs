/*
 * Opens files embedded in the assembly as manifest resources, looked up by full resource name.
 * Each property access opens a new stream that the caller must dispose. GetManifestResourceStream
 * returns null when no resource has that exact name.
 */
namespace Dalrilor.Common.IO
{
    using System.IO;
    using System.Reflection;

    internal class EmbeddedResources
    {
        public static Stream LicensePublicKey => EmbeddedResources.GetResource("Dalrilor.Common.IO.Resources.dalrilor.pubkey");

        internal static Stream LicenseRevocationList => EmbeddedResources.GetResource("Dalrilor.Common.IO.Resources.LicenseRevocationList.json");

        private static Stream GetResource(string name)
        {
            var assembly = typeof(EmbeddedResources).GetTypeInfo().Assembly;
            var resource = assembly.GetManifestResourceStream(name);
            return resource;
        }
    }
}
