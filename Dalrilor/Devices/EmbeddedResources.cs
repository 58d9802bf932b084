/*
 * Opens resources embedded in the assembly that contains this class, looked up by manifest name.
 */
using System.IO;
using System.Reflection;

namespace Dalrilor.Devices
{
    internal static class EmbeddedResources
    {
        /// <summary>
        /// Each property access opens a new stream, which the caller must dispose.
        /// </summary>
        public static Stream AndroidSettingsApp => GetResource("Dalrilor.Devices.Resources.settings.apk");

        public static Stream MiniCap => GetResource("Dalrilor.Devices.Android.Mini.minicap.zip");

        public static Stream MiniTouch => GetResource("Dalrilor.Devices.Android.Mini.minitouch.zip");

        public static Stream RotationWatcher => GetResource("Dalrilor.Devices.Android.Mini.RotationWatcher.apk");

        public static Stream ScrCpy => GetResource("Dalrilor.Devices.Android.ScrCpy.scrcpy-server.bin");

        /// <summary>
        /// Reads the script resource fully as text and disposes the stream itself.
        /// </summary>
        public static string ClickAlertButton
        {
            get
            {
                using (Stream stream = GetResource("Dalrilor.Devices.iOS.ClickAlertButton.js"))
                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        public static Stream iOSBootScreen => GetResource("Dalrilor.Devices.Resources.ios_boot.jpg");

        static Stream GetResource(string name)
        {
            Assembly thisAssembly = System.Reflection.IntrospectionExtensions.GetTypeInfo(typeof(EmbeddedResources)).Assembly;
            // GetManifestResourceStream returns null when no resource has this name.
            return thisAssembly.GetManifestResourceStream(name);
        }
    }
}
