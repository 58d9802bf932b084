using System.IO;
using System.Reflection;

namespace Dalrilor.WebDriverAgent
{
    /// <summary>
    /// Exposes access to the resources embedded in the Dalrilor.WebDriverAgent
    /// assembly.
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// Gets a <see cref="Stream"/> that represents the compressed binaries of the
        /// WebDriverAgent component.
        /// </summary>
        public static Stream WebDriverAgent
        {
            // Each read opens a new stream for the caller to dispose.
            get
            {
                string resourceName = "Dalrilor.WebDriverAgent.WebDriverAgent.zip";
                // GetTypeInfo reaches the assembly on .NET Standard 1.0; the stream is null unless
                // this exact name exists.
                return typeof(Resources).GetTypeInfo().Assembly.GetManifestResourceStream(resourceName);
            }
        }
    }
}
