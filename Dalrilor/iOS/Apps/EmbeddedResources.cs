using System.IO;
using System.Reflection;

namespace Dalrilor.iOS.Apps
{
    internal class EmbeddedResources
    {
        /// <summary>
        /// Gets the icon shown for an application package that has none.
        /// </summary>
        public static Stream DefaultiOSIcon => GetResource("Dalrilor.iOS.Apps.Resources.DefaultiOSIcon.png");

        private static Stream GetResource(string name)
            => typeof(EmbeddedResources).GetTypeInfo().Assembly.GetManifestResourceStream(name);
    }
}
