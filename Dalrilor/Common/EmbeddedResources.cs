/*
 * Opens streams embedded in this assembly by manifest resource name; GetManifestResourceStream
 * returns null when no resource matches that name.
 */
using System.IO;
using System.Reflection;

namespace Dalrilor.Common
{
    internal static class EmbeddedResources
    {
        public static Stream DefaultAndroidIcon
        {
            get { return GetResource("Dalrilor.Common.Resources.default-Android-icon.png"); }
        }

        private static Stream GetResource(string name)
        {
            return typeof(EmbeddedResources).GetTypeInfo().Assembly.GetManifestResourceStream(name);
        }
    }
}
