/*
 * Holds an app's entitlements as a flat set of optional properties that Newtonsoft.Json reads and
 * writes under camelCase keys. Every serialized property uses NullValueHandling.Ignore, so a
 * property left null is left out of the JSON output, and a null token in input JSON leaves the
 * property unset. Because the flags are nullable, a missing entitlement and an explicit false stay
 * distinct. Keys takes no part in JSON at all, and the class holds no logic beyond its
 * auto-properties.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dalrilor.iOS.Apps
{
    /// <summary>
    /// Values come either from deserialization or from code assigning properties; no property
    /// validates what it is given, so any string or sequence passes through unchanged.
    /// </summary>
    public class EntitlementsSummary : IEntitlements
    {
        /// <summary>
        /// Flags like this one are bool? and so have three states: null means the key is absent and
        /// is omitted on output, while true and false are both written out.
        /// </summary>
        [JsonProperty("addressBook", NullValueHandling = NullValueHandling.Ignore)]
        public bool? AddressBook { get; set; }

        /// <summary>
        /// List entries are IEnumerable&lt;string&gt;; Newtonsoft fills them with a
        /// List&lt;string&gt; when reading, while a caller may assign any sequence, which is
        /// enumerated only when serialized. A null list is omitted, but an empty one is written as
        /// [].
        /// </summary>
        [JsonProperty("applicationGroups", NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<string> ApplicationGroups { get; set; }

        /// <summary>
        /// String entries are written only when non-null; an empty string is not null, so it still
        /// appears in the output.
        /// </summary>
        [JsonProperty("applicationIdentifier", NullValueHandling = NullValueHandling.Ignore)]
        public string ApplicationIdentifier { get; set; }

        [JsonProperty("appSandbox", NullValueHandling = NullValueHandling.Ignore)]
        public bool? AppSandbox { get; set; }

        [JsonProperty("apsEnvironment", NullValueHandling = NullValueHandling.Ignore)]
        public string ApsEnvironment { get; set; }

        [JsonProperty("associatedDomains", NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<string> AssociatedDomains { get; set; }

        [JsonProperty("audioVideoBridging", NullValueHandling = NullValueHandling.Ignore)]
        public bool? AudioVideoBridging { get; set; }

        [JsonProperty("betaReportsActive", NullValueHandling = NullValueHandling.Ignore)]
        public bool? BetaReportsActive { get; set; }

        [JsonProperty("bluetooth", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Bluetooth { get; set; }

        [JsonProperty("bookmarksAppScope", NullValueHandling = NullValueHandling.Ignore)]
        public bool? BookmarksAppScope { get; set; }

        [JsonProperty("bookmarksDocumentScope", NullValueHandling = NullValueHandling.Ignore)]
        public bool? BookmarksDocumentScope { get; set; }

        [JsonProperty("calendars", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Calendars { get; set; }

        [JsonProperty("camera", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Camera { get; set; }

        /// <summary>
        /// Kept as a raw string rather than an enum, so whatever value the JSON holds is stored
        /// without checking.
        /// </summary>
        [JsonProperty("defaultDataProtection", NullValueHandling = NullValueHandling.Ignore)]
        public string DefaultDataProtection { get; set; }

        [JsonProperty("downloadsReadWrite", NullValueHandling = NullValueHandling.Ignore)]
        public bool? DownloadsReadWrite { get; set; }

        [JsonProperty("firewire", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Firewire { get; set; }

        [JsonProperty("getTaskAllow", NullValueHandling = NullValueHandling.Ignore)]
        public bool? GetTaskAllow { get; set; }

        [JsonProperty("healthKit", NullValueHandling = NullValueHandling.Ignore)]
        public bool? HealthKit { get; set; }

        [JsonProperty("homeKit", NullValueHandling = NullValueHandling.Ignore)]
        public bool? HomeKit { get; set; }

        /// <summary>
        /// The property name starts in lowercase and matches its key exactly; the JsonProperty name
        /// is what governs serialization either way.
        /// </summary>
        [JsonProperty("iCloudDocumentStore", NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<string> iCloudDocumentStore { get; set; }

        /// <summary>
        /// Unlike iCloudDocumentStore just above, this is one string rather than a list, so code
        /// reading both must treat them differently.
        /// </summary>
        [JsonProperty("iCloudKeyValueStore", NullValueHandling = NullValueHandling.Ignore)]
        public string iCloudKeyValueStore { get; set; }

        [JsonProperty("inAppPayments", NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<string> InAppPayments { get; set; }

        [JsonProperty("inheritSecurity", NullValueHandling = NullValueHandling.Ignore)]
        public bool? InheritSecurity { get; set; }

        [JsonProperty("interAppAudio", NullValueHandling = NullValueHandling.Ignore)]
        public bool? InterAppAudio { get; set; }

        [JsonProperty("keychainAccessGroups", NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<string> KeychainAccessGroups { get; set; }

        /// <summary>
        /// JsonIgnore keeps this out of both writing and reading, so it stays null after
        /// deserialization unless code sets it, and setting it changes no other property.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<string> Keys { get; set; }

        [JsonProperty("location", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Location { get; set; }

        [JsonProperty("microphone", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Microphone { get; set; }

        [JsonProperty("moviesReadOnly", NullValueHandling = NullValueHandling.Ignore)]
        public bool? MoviesReadOnly { get; set; }

        [JsonProperty("moviesReadWrite", NullValueHandling = NullValueHandling.Ignore)]
        public bool? MoviesReadWrite { get; set; }

        [JsonProperty("musicReadOnly", NullValueHandling = NullValueHandling.Ignore)]
        public bool? MusicReadOnly { get; set; }

        [JsonProperty("musicReadWrite", NullValueHandling = NullValueHandling.Ignore)]
        public bool? MusicReadWrite { get; set; }

        [JsonProperty("networkClient", NullValueHandling = NullValueHandling.Ignore)]
        public bool? NetworkClient { get; set; }

        [JsonProperty("networkExtensions", NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<string> NetworkExtensions { get; set; }

        [JsonProperty("networkServer", NullValueHandling = NullValueHandling.Ignore)]
        public bool? NetworkServer { get; set; }

        [JsonProperty("picturesReadOnly", NullValueHandling = NullValueHandling.Ignore)]
        public bool? PicturesReadOnly { get; set; }

        [JsonProperty("picturesReadWrite", NullValueHandling = NullValueHandling.Ignore)]
        public bool? PicturesReadWrite { get; set; }

        [JsonProperty("print", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Print { get; set; }

        [JsonProperty("scriptingTargets", NullValueHandling = NullValueHandling.Ignore)]
        public bool? ScriptingTargets { get; set; }

        [JsonProperty("serial", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Serial { get; set; }

        [JsonProperty("siriKit", NullValueHandling = NullValueHandling.Ignore)]
        public bool? SiriKit { get; set; }

        /// <summary>
        /// TeamIdentifier and ApplicationIdentifier are separate strings; nothing here keeps them
        /// consistent with each other.
        /// </summary>
        [JsonProperty("teamIdentifier", NullValueHandling = NullValueHandling.Ignore)]
        public string TeamIdentifier { get; set; }

        [JsonProperty("usb", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Usb { get; set; }

        [JsonProperty("userSelectedFilesExecutable", NullValueHandling = NullValueHandling.Ignore)]
        public bool? UserSelectedFilesExecutable { get; set; }

        [JsonProperty("userSelectedFilesReadOnly", NullValueHandling = NullValueHandling.Ignore)]
        public bool? UserSelectedFilesReadOnly { get; set; }

        [JsonProperty("userSelectedFilesReadWrite", NullValueHandling = NullValueHandling.Ignore)]
        public bool? UserSelectedFilesReadWrite { get; set; }

        /// <summary>
        /// Like the other lists, this is omitted when null and written as [] when empty.
        /// </summary>
        [JsonProperty("vpnApi", NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<string> VpnApi { get; set; }
    }
}
