/*
 * Exposes the zipped WebDriverAgent icon archive embedded in this assembly, opening a new manifest
 * resource stream on each property access.
 */
using System.IO;
using System.Reflection;

namespace Dalrilor.iOS.CodeSigning
{
    internal class EmbeddedResources
    {
        public static Stream WebDriverAgentIcons => GetResource("Dalrilor.iOS.CodeSigning.Resources.WebDriverAgentIcons.zip");

        private static Stream GetResource(string name)
            => typeof(EmbeddedResources).GetTypeInfo().Assembly.GetManifestResourceStream(name);
    }
}
