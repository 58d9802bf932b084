using Claunia.PropertyList;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dalrilor.iOS.Apps
{
    /// <summary>
    /// The entitlements of an app or a provisioning profile: a property list whose keys are the
    /// entitlement names. A key that is absent reads as <c>null</c>; setting <c>null</c> removes it.
    /// </summary>
    public class Entitlements : PropertyList, IEntitlements
    {
        /// <summary>
        /// Wraps an existing entitlements dictionary.
        /// </summary>
        /// <param name="dict">The dictionary of entitlements.</param>
        /// <param name="readOnly">Whether the setters refuse changes.</param>
        public Entitlements(NSDictionary dict, bool readOnly)
            : base(dict, readOnly)
        {
        }

        /// <summary>
        /// Parses an entitlements property list; a writable instance keeps the stream, so
        /// <see cref="PropertyList.Save()"/> writes back to it.
        /// </summary>
        /// <param name="stream">The property list.</param>
        /// <param name="readOnly">Whether the setters refuse changes.</param>
        public Entitlements(Stream stream, bool readOnly)
            : base(stream, readOnly)
        {
        }

        /// <summary>
        /// Gets the entitlement names present.
        /// </summary>
        public IEnumerable<string> Keys
        {
            get { return this.Dictionary.Keys.ToArray(); }
        }

        /// <summary>
        /// Gets or sets the <c>application-identifier</c> entitlement.
        /// </summary>
        public string ApplicationIdentifier
        {
            get { return this.GetString("application-identifier"); }
            set { this.SetString("application-identifier", value); }
        }

        /// <summary>
        /// Gets or sets the <c>get-task-allow</c> entitlement.
        /// </summary>
        public bool? GetTaskAllow
        {
            get { return this.GetNullableBoolean("get-task-allow"); }
            set { this.SetNullableBoolean("get-task-allow", value); }
        }

        /// <summary>
        /// Gets or sets the <c>aps-environment</c> entitlement.
        /// </summary>
        public string ApsEnvironment
        {
            get { return this.GetString("aps-environment"); }
            set { this.SetString("aps-environment", value); }
        }

        /// <summary>
        /// Gets or sets the <c>beta-reports-active</c> entitlement.
        /// </summary>
        public bool? BetaReportsActive
        {
            get { return this.GetNullableBoolean("beta-reports-active"); }
            set { this.SetNullableBoolean("beta-reports-active", value); }
        }

        /// <summary>
        /// Gets or sets the <c>keychain-access-groups</c> entitlement.
        /// </summary>
        public IEnumerable<string> KeychainAccessGroups
        {
            get { return this.GetStringArray("keychain-access-groups"); }
            set { this.SetStringArray("keychain-access-groups", value); }
        }

        /// <summary>
        /// Gets or sets the <c>com.apple.developer.team-identifier</c> entitlement.
        /// </summary>
        public string TeamIdentifier
        {
            get { return this.GetString("com.apple.developer.team-identifier"); }
            set { this.SetString("com.apple.developer.team-identifier", value); }
        }

        /// <summary>
        /// Gets or sets the <c>com.apple.developer.associated-domains</c> entitlement.
        /// </summary>
        public IEnumerable<string> AssociatedDomains
        {
            get { return this.GetStringArray("com.apple.developer.associated-domains"); }
            set { this.SetStringArray("com.apple.developer.associated-domains", value); }
        }

        /// <summary>
        /// Gets or sets the <c>com.apple.security.app-sandbox</c> entitlement.
        /// </summary>
        public bool? AppSandbox
        {
            get { return this.GetNullableBoolean("com.apple.security.app-sandbox"); }
            set { this.SetNullableBoolean("com.apple.security.app-sandbox", value); }
        }

        /// <summary>
        /// Gets or sets the <c>com.apple.security.application-groups</c> entitlement.
        /// </summary>
        public IEnumerable<string> ApplicationGroups
        {
            get { return this.GetStringArray("com.apple.security.application-groups"); }
            set { this.SetStringArray("com.apple.security.application-groups", value); }
        }

        /// <summary>
        /// Gets or sets the <c>com.apple.security.assets.movies.read-only</c> entitlement.
        /// </summary>
        public bool? MoviesReadOnly
        {
            get { return this.GetNullableBoolean("com.apple.security.assets.movies.read-only"); }
            set { this.SetNullableBoolean("com.apple.security.assets.movies.read-only", value); }
        }

        /// <summary>
        /// Gets or sets the <c>com.apple.security.assets.movies.read-write</c> entitlement.
        /// </summary>
        public bool? MoviesReadWrite
        {
            get { return this.GetNullableBoolean("com.apple.security.assets.movies.read-write"); }
            set { this.SetNullableBoolean("com.apple.security.assets.movies.read-write", value); }
        }

        /// <summary>
        /// Gets or sets the <c>com.apple.security.assets.music.read-only</c> entitlement.
        /// </summary>
        public bool? MusicReadOnly
        {
            get { return this.GetNullableBoolean("com.apple.security.assets.music.read-only"); }
            set { this.SetNullableBoolean("com.apple.security.assets.music.read-only", value); }
        }

        /// <summary>
        /// Gets or sets the <c>com.apple.security.assets.music.read-write</c> entitlement.
        /// </summary>
        public bool? MusicReadWrite
        {
            get { return this.GetNullableBoolean("com.apple.security.assets.music.read-write"); }
            set { this.SetNullableBoolean("com.apple.security.assets.music.read-write", value); }
        }

        /// <summary>
        /// Gets or sets the <c>com.apple.security.assets.pictures.read-only</c> entitlement.
        /// </summary>
        public bool? PicturesReadOnly
        {
            get { return this.GetNullableBoolean("com.apple.security.assets.pictures.read-only"); }
            set { this.SetNullableBoolean("com.apple.security.assets.pictures.read-only", value); }
        }

        /// <summary>
        /// Gets or sets the <c>com.apple.security.assets.pictures.read-write</c> entitlement.
        /// </summary>
        public bool? PicturesReadWrite
        {
            get { return this.GetNullableBoolean("com.apple.security.assets.pictures.read-write"); }
            set { this.SetNullableBoolean("com.apple.security.assets.pictures.read-write", value); }
        }

        /// <summary>
        /// Gets or sets the <c>com.apple.security.device.audio-video-bridging</c> entitlement.
        /// </summary>
        public bool? AudioVideoBridging
        {
            get { return this.GetNullableBoolean("com.apple.security.device.audio-video-bridging"); }
            set { this.SetNullableBoolean("com.apple.security.device.audio-video-bridging", value); }
        }

        /// <summary>
        /// Gets or sets the <c>com.apple.security.device.bluetooth</c> entitlement.
        /// </summary>
        public bool? Bluetooth
        {
            get { return this.GetNullableBoolean("com.apple.security.device.bluetooth"); }
            set { this.SetNullableBoolean("com.apple.security.device.bluetooth", value); }
        }

        /// <summary>
        /// Gets or sets the <c>com.apple.security.device.camera</c> entitlement.
        /// </summary>
        public bool? Camera
        {
            get { return this.GetNullableBoolean("com.apple.security.device.camera"); }
            set { this.SetNullableBoolean("com.apple.security.device.camera", value); }
        }

        /// <summary>
        /// Gets or sets the <c>com.apple.security.device.firewire</c> entitlement.
        /// </summary>
        public bool? Firewire
        {
            get { return this.GetNullableBoolean("com.apple.security.device.firewire"); }
            set { this.SetNullableBoolean("com.apple.security.device.firewire", value); }
        }

        /// <summary>
        /// Gets or sets the <c>com.apple.security.device.microphone</c> entitlement.
        /// </summary>
        public bool? Microphone
        {
            get { return this.GetNullableBoolean("com.apple.security.device.microphone"); }
            set { this.SetNullableBoolean("com.apple.security.device.microphone", value); }
        }

        /// <summary>
        /// Gets or sets the <c>com.apple.security.device.serial</c> entitlement.
        /// </summary>
        public bool? Serial
        {
            get { return this.GetNullableBoolean("com.apple.security.device.serial"); }
            set { this.SetNullableBoolean("com.apple.security.device.serial", value); }
        }

        /// <summary>
        /// Gets or sets the <c>com.apple.security.device.usb</c> entitlement.
        /// </summary>
        public bool? Usb
        {
            get { return this.GetNullableBoolean("com.apple.security.device.usb"); }
            set { this.SetNullableBoolean("com.apple.security.device.usb", value); }
        }

        /// <summary>
        /// Gets or sets the <c>com.apple.security.files.downloads.read-write</c> entitlement.
        /// </summary>
        public bool? DownloadsReadWrite
        {
            get { return this.GetNullableBoolean("com.apple.security.files.downloads.read-write"); }
            set { this.SetNullableBoolean("com.apple.security.files.downloads.read-write", value); }
        }

        /// <summary>
        /// Gets or sets the <c>com.apple.security.files.bookmarks.app-scope</c> entitlement.
        /// </summary>
        public bool? BookmarksAppScope
        {
            get { return this.GetNullableBoolean("com.apple.security.files.bookmarks.app-scope"); }
            set { this.SetNullableBoolean("com.apple.security.files.bookmarks.app-scope", value); }
        }

        /// <summary>
        /// Gets or sets the <c>com.apple.security.files.bookmarks.document-scope</c> entitlement.
        /// </summary>
        public bool? BookmarksDocumentScope
        {
            get { return this.GetNullableBoolean("com.apple.security.files.bookmarks.document-scope"); }
            set { this.SetNullableBoolean("com.apple.security.files.bookmarks.document-scope", value); }
        }

        /// <summary>
        /// Gets or sets the <c>com.apple.security.files.user-selected.read-only</c> entitlement.
        /// </summary>
        public bool? UserSelectedFilesReadOnly
        {
            get { return this.GetNullableBoolean("com.apple.security.files.user-selected.read-only"); }
            set { this.SetNullableBoolean("com.apple.security.files.user-selected.read-only", value); }
        }

        /// <summary>
        /// Gets or sets the <c>com.apple.security.files.user-selected.read-write</c> entitlement.
        /// </summary>
        public bool? UserSelectedFilesReadWrite
        {
            get { return this.GetNullableBoolean("com.apple.security.files.user-selected.read-write"); }
            set { this.SetNullableBoolean("com.apple.security.files.user-selected.read-write", value); }
        }

        /// <summary>
        /// Gets or sets the <c>com.apple.security.files.user-selected.executable</c> entitlement.
        /// </summary>
        public bool? UserSelectedFilesExecutable
        {
            get { return this.GetNullableBoolean("com.apple.security.files.user-selected.executable"); }
            set { this.SetNullableBoolean("com.apple.security.files.user-selected.executable", value); }
        }

        /// <summary>
        /// Gets or sets the <c>com.apple.security.inherit</c> entitlement.
        /// </summary>
        public bool? InheritSecurity
        {
            get { return this.GetNullableBoolean("com.apple.security.inherit"); }
            set { this.SetNullableBoolean("com.apple.security.inherit", value); }
        }

        /// <summary>
        /// Gets or sets the <c>com.apple.security.network.client</c> entitlement.
        /// </summary>
        public bool? NetworkClient
        {
            get { return this.GetNullableBoolean("com.apple.security.network.client"); }
            set { this.SetNullableBoolean("com.apple.security.network.client", value); }
        }

        /// <summary>
        /// Gets or sets the <c>com.apple.security.network.server</c> entitlement.
        /// </summary>
        public bool? NetworkServer
        {
            get { return this.GetNullableBoolean("com.apple.security.network.server"); }
            set { this.SetNullableBoolean("com.apple.security.network.server", value); }
        }

        /// <summary>
        /// Gets or sets the <c>com.apple.security.personal-information.addressbook</c> entitlement.
        /// </summary>
        public bool? AddressBook
        {
            get { return this.GetNullableBoolean("com.apple.security.personal-information.addressbook"); }
            set { this.SetNullableBoolean("com.apple.security.personal-information.addressbook", value); }
        }

        /// <summary>
        /// Gets or sets the <c>com.apple.security.personal-information.calendars</c> entitlement.
        /// </summary>
        public bool? Calendars
        {
            get { return this.GetNullableBoolean("com.apple.security.personal-information.calendars"); }
            set { this.SetNullableBoolean("com.apple.security.personal-information.calendars", value); }
        }

        /// <summary>
        /// Gets or sets the <c>com.apple.security.personal-information.location</c> entitlement.
        /// </summary>
        public bool? Location
        {
            get { return this.GetNullableBoolean("com.apple.security.personal-information.location"); }
            set { this.SetNullableBoolean("com.apple.security.personal-information.location", value); }
        }

        /// <summary>
        /// Gets or sets the <c>com.apple.security.print</c> entitlement.
        /// </summary>
        public bool? Print
        {
            get { return this.GetNullableBoolean("com.apple.security.print"); }
            set { this.SetNullableBoolean("com.apple.security.print", value); }
        }

        /// <summary>
        /// Gets or sets the <c>com.apple.security.scripting-targets</c> entitlement.
        /// </summary>
        public bool? ScriptingTargets
        {
            get { return this.GetNullableBoolean("com.apple.security.scripting-targets"); }
            set { this.SetNullableBoolean("com.apple.security.scripting-targets", value); }
        }

        /// <summary>
        /// Gets or sets the <c>com.apple.developer.in-app-payments</c> entitlement.
        /// </summary>
        public IEnumerable<string> InAppPayments
        {
            get { return this.GetStringArray("com.apple.developer.in-app-payments"); }
            set { this.SetStringArray("com.apple.developer.in-app-payments", value); }
        }

        /// <summary>
        /// Gets or sets the <c>com.apple.developer.networking.networkextension</c> entitlement.
        /// </summary>
        public IEnumerable<string> NetworkExtensions
        {
            get { return this.GetStringArray("com.apple.developer.networking.networkextension"); }
            set { this.SetStringArray("com.apple.developer.networking.networkextension", value); }
        }

        /// <summary>
        /// Gets or sets the <c>inter-app-audio</c> entitlement.
        /// </summary>
        public bool? InterAppAudio
        {
            get { return this.GetNullableBoolean("inter-app-audio"); }
            set { this.SetNullableBoolean("inter-app-audio", value); }
        }

        /// <summary>
        /// Gets or sets the <c>com.apple.developer.healthkit</c> entitlement.
        /// </summary>
        public bool? HealthKit
        {
            get { return this.GetNullableBoolean("com.apple.developer.healthkit"); }
            set { this.SetNullableBoolean("com.apple.developer.healthkit", value); }
        }

        /// <summary>
        /// Gets or sets the <c>com.apple.developer.ubiquity-kvstore-identifier</c> entitlement.
        /// </summary>
        public string iCloudKeyValueStore
        {
            get { return this.GetString("com.apple.developer.ubiquity-kvstore-identifier"); }
            set { this.SetString("com.apple.developer.ubiquity-kvstore-identifier", value); }
        }

        /// <summary>
        /// Gets or sets the <c>com.apple.developer.ubiquity-container-identifiers</c> entitlement.
        /// </summary>
        public IEnumerable<string> iCloudDocumentStore
        {
            get { return this.GetStringArray("com.apple.developer.ubiquity-container-identifiers"); }
            set { this.SetStringArray("com.apple.developer.ubiquity-container-identifiers", value); }
        }

        /// <summary>
        /// Gets or sets the <c>com.apple.developer.homekit</c> entitlement.
        /// </summary>
        public bool? HomeKit
        {
            get { return this.GetNullableBoolean("com.apple.developer.homekit"); }
            set { this.SetNullableBoolean("com.apple.developer.homekit", value); }
        }

        /// <summary>
        /// Gets or sets the <c>com.apple.developer.default-data-protection</c> entitlement.
        /// </summary>
        public string DefaultDataProtection
        {
            get { return this.GetString("com.apple.developer.default-data-protection"); }
            set { this.SetString("com.apple.developer.default-data-protection", value); }
        }

        /// <summary>
        /// Gets or sets the <c>com.apple.developer.networking.vpn.api</c> entitlement.
        /// </summary>
        public IEnumerable<string> VpnApi
        {
            get { return this.GetStringArray("com.apple.developer.networking.vpn.api"); }
            set { this.SetStringArray("com.apple.developer.networking.vpn.api", value); }
        }

        /// <summary>
        /// Gets or sets the <c>com.apple.developer.siri</c> entitlement.
        /// </summary>
        public bool? SiriKit
        {
            get { return this.GetNullableBoolean("com.apple.developer.siri"); }
            set { this.SetNullableBoolean("com.apple.developer.siri", value); }
        }

        /// <summary>
        /// Creates an empty, writable set of entitlements.
        /// </summary>
        /// <returns>The entitlements.</returns>
        public static Entitlements Create()
        {
            return new Entitlements(new NSDictionary(), false);
        }

        /// <summary>
        /// Copies the entitlements into an <see cref="EntitlementsSummary"/> for JSON output. Lists
        /// are copied (an absent list stays <c>null</c>), so the summary does not follow later changes.
        /// </summary>
        /// <returns>The summary.</returns>
        public EntitlementsSummary ToSummary()
        {
            return new EntitlementsSummary()
            {
                ApplicationIdentifier = this.ApplicationIdentifier,
                GetTaskAllow = this.GetTaskAllow,
                ApsEnvironment = this.ApsEnvironment,
                BetaReportsActive = this.BetaReportsActive,
                KeychainAccessGroups = this.Dictionary.ContainsKey("keychain-access-groups") ? this.KeychainAccessGroups.ToArray() : null,
                TeamIdentifier = this.TeamIdentifier,
                AssociatedDomains = this.Dictionary.ContainsKey("com.apple.developer.associated-domains") ? this.AssociatedDomains.ToArray() : null,
                AppSandbox = this.AppSandbox,
                ApplicationGroups = this.Dictionary.ContainsKey("com.apple.security.application-groups") ? this.ApplicationGroups.ToArray() : null,
                MoviesReadOnly = this.MoviesReadOnly,
                MoviesReadWrite = this.MoviesReadWrite,
                MusicReadOnly = this.MusicReadOnly,
                MusicReadWrite = this.MusicReadWrite,
                PicturesReadOnly = this.PicturesReadOnly,
                PicturesReadWrite = this.PicturesReadWrite,
                AudioVideoBridging = this.AudioVideoBridging,
                Bluetooth = this.Bluetooth,
                Camera = this.Camera,
                Firewire = this.Firewire,
                Microphone = this.Microphone,
                Serial = this.Serial,
                Usb = this.Usb,
                DownloadsReadWrite = this.DownloadsReadWrite,
                BookmarksAppScope = this.BookmarksAppScope,
                BookmarksDocumentScope = this.BookmarksDocumentScope,
                UserSelectedFilesReadOnly = this.UserSelectedFilesReadOnly,
                UserSelectedFilesReadWrite = this.UserSelectedFilesReadWrite,
                UserSelectedFilesExecutable = this.UserSelectedFilesExecutable,
                InheritSecurity = this.InheritSecurity,
                NetworkClient = this.NetworkClient,
                NetworkServer = this.NetworkServer,
                AddressBook = this.AddressBook,
                Calendars = this.Calendars,
                Location = this.Location,
                Print = this.Print,
                ScriptingTargets = this.ScriptingTargets,
                InAppPayments = this.Dictionary.ContainsKey("com.apple.developer.in-app-payments") ? this.InAppPayments.ToArray() : null,
                NetworkExtensions = this.Dictionary.ContainsKey("com.apple.developer.networking.networkextension") ? this.NetworkExtensions.ToArray() : null,
                InterAppAudio = this.InterAppAudio,
                HealthKit = this.HealthKit,
                iCloudKeyValueStore = this.iCloudKeyValueStore,
                iCloudDocumentStore = this.Dictionary.ContainsKey("com.apple.developer.ubiquity-container-identifiers") ? this.iCloudDocumentStore.ToArray() : null,
                HomeKit = this.HomeKit,
                DefaultDataProtection = this.DefaultDataProtection,
                VpnApi = this.Dictionary.ContainsKey("com.apple.developer.networking.vpn.api") ? this.VpnApi.ToArray() : null,
                SiriKit = this.SiriKit,
                Keys = this.Keys
            };
        }
    }
}
