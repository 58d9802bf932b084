using System.IO;
using System.Reflection;

namespace Dalrilor.Automation
{
    /// <summary>
    /// Provides access to .NET-embedded resources.
    /// </summary>
    internal static class EmbeddedResources
    {
        /// <summary>
        /// Every property opens a new stream on each access. The caller owns that stream and must
        /// dispose it. A resource name that is not found gives null.
        /// </summary>
        public static Stream UIAutomationTestServer { get { return GetResource("Dalrilor.Automation.Resources.uiautomator2-server-test.apk"); } }

        public static Stream UIAutomationServer { get { return GetResource("Dalrilor.Automation.Resources.uiautomator2-server.apk"); } }

        /// <summary>
        /// Gets the compiled AndroidManifest.xml for the X# test server binary.
        /// </summary>
        public static Stream CompiledAndroidManifest { get { return GetResource("Dalrilor.Automation.Resources.AndroidManifest.bin"); } }


        /// <summary>
        /// Gets the compiled AndroidManifest.xml for the X# test server binary.
        /// </summary>
        public static byte[] CompiledAndroidManifestBytes { get { return GetResourceBytes("Dalrilor.Automation.Resources.AndroidManifest.bin"); } }

        /// <summary>
        /// Gets the X# test server binary.
        /// </summary>
        public static Stream TestServerApk { get { return GetResource("Dalrilor.Automation.Resources.TestServer.apk"); } }

        /// <summary>
        /// Gets the zipalign.exe binary for Windows platforms.
        /// </summary>
        public static byte[] ZipAlign { get { return GetResourceBytes("Dalrilor.Automation.Resources.zipalign.exe"); } }

        /// <summary>
        /// Gets the binary for the default keystore, which is used to sign APK archives.
        /// </summary>
        public static Stream DefaultKeystore { get { return GetResource("Dalrilor.Automation.RootDir.Automation.Android.settings.debug.keystore"); } }

        /// <summary>
        /// Gets the Frank test server for iOS.
        /// </summary>
        public static Stream FrankTestServer { get { return GetResource("Dalrilor.Automation.Resources.libfrank.extensions.dylib"); } }

        /// <summary>
        /// Returns null when the resource does not exist. Otherwise it reads the whole resource,
        /// whose length must fit in an int.
        /// </summary>
        private static byte[] GetResourceBytes(string name)
        {
            using (var stream = EmbeddedResources.GetResource(name))
            {
                if (stream == null)
                {
                    return null;
                }

                using (BinaryReader binaryReader = new BinaryReader(stream))
                {
                    // This uses Length, so it relies on the resource stream being seekable.
                    return binaryReader.ReadBytes((int)stream.Length);
                }
            }
        }

        private static Stream GetResource(string name)
        {
            Assembly assembly = typeof(EmbeddedResources).GetTypeInfo().Assembly;
            // This looks only in the assembly that contains EmbeddedResources. The name must match
            // the full manifest resource name, including letter case.
            return assembly.GetManifestResourceStream(name);
        }
    }
}
