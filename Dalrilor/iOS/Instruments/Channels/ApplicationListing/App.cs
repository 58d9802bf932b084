using System.Collections.Generic;

namespace Dalrilor.iOS.Instruments.Channels.ApplicationListing
{
    /// <summary>
    /// Represents a native iOS application.
    /// </summary>
    public class App
    {
        /// <summary>
        /// Wraps the raw dictionary returned by the device; all properties read from it lazily.
        /// </summary>
        public App(Dictionary<string, object> dictionary)
        {
            if (dictionary == null)
            {
                throw new System.ArgumentNullException(nameof(dictionary));
            }

            this.Dictionary = dictionary;
        }

        public Dictionary<string, object> Dictionary { get; private set; }

        public string ExtensionDictionary => this.GetValueOrNull("ExtensionDictionary");

        public string Version => this.GetValueOrNull("Version");

        public string DisplayName => this.GetValueOrNull("DisplayName");

        public string CFBundleIdentifier => this.GetValueOrNull("CFBundleIdentifier");

        public string BundlePath => this.GetValueOrNull("BundlePath");

        public string ExecutableName => this.GetValueOrNull("ExecutableName");

        public string Restricted => this.GetValueOrNull("Restricted");

        public string Type => this.GetValueOrNull("Type");

        public string PluginIdentifier => this.GetValueOrNull("PluginIdentifier");

        public string PluginUUID => this.GetValueOrNull("PluginUUID");

        public string ContainerBundleIdentifier => this.GetValueOrNull("ContainerBundleIdentifier");

        public string ContainerBundlePath => this.GetValueOrNull("ContainerBundlePath");

        public string Placeholder => this.GetValueOrNull("Placeholder");

        public string AppExtensionUUIDs => this.GetValueOrNull("AppExtensionUUIDs");

        /// <summary>
        /// May return null when the device sent no bundle identifier.
        /// </summary>
        public override string ToString() => this.CFBundleIdentifier;

        /// <summary>
        /// Gets a value from the <see cref="Dictionary"/>, or <see langword="null"/> if
        /// the value is not defined.
        /// </summary>
        /// <param name="key">The key whose value to get.</param>
        /// <returns>The value of the specified key, or <see langword="null"/> if
        /// the value is not defined.</returns>
        public string? GetValueOrNull(string key)
        {
            // A missing key yields null instead of the KeyNotFoundException the indexer would
            // throw.
            if (!this.Dictionary.ContainsKey(key))
            {
                return null;
            }

            // Values that are present but not strings, such as numbers or nested dictionaries,
            // also come back as null.
            return this.Dictionary[key] as string;
        }
    }
}
