namespace Dalrilor.WebDriver
{
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// Contains the embedded resources of the WebDriver server.
    /// </summary>
    internal static class EmbeddedResources
    {
        /// <summary>
        /// Gets a stream containing the JSON list of the commands the spy offers by default. Each
        /// read opens a new stream, which the caller owns.
        /// </summary>
        public static Stream Commands
        {
            get
            {
                return GetResource("Dalrilor.WebDriver.Resources.Commands.json");
            }
        }

        /// <summary>
        /// Opens the resource of the given manifest name, or returns <see langword="null"/> when
        /// there is none.
        /// </summary>
        private static Stream GetResource(string name)
        {
            return typeof(EmbeddedResources).GetTypeInfo().Assembly.GetManifestResourceStream(name);
        }
    }
}
