using System.Collections.Generic;

namespace Dalrilor.iOS.Apps
{
    /// <summary>
    /// Each nullable flag is null when the key is absent, so an unset entitlement is not written
    /// out as false.
    /// </summary>
    public interface IEntitlements
    {
        /// <summary>
        /// Apple ID prefix. See <a href="https://developer.apple.com/library/ios/documentation/General/Conceptual/AppStoreDistributionTutorial/AppIDs/AppIDs.html#//apple_ref/doc/uid/TP40012673-CH25-SW1">Apple ID prefix</a>
        /// for instructions.
        /// </summary>
        string ApplicationIdentifier { get; set; }

        bool? GetTaskAllow { get; set; }

        string ApsEnvironment { get; set; }

        bool? BetaReportsActive { get; set; }

        /// <summary>
        /// Verifies that your app is allowed access to the keychain. Prior to performing any Keychain
        /// Services operation, each app calls the <c>keychain-access-groups</c> entitlement to determine
        /// which access groups it is allowed to access. If the app that generates the request for a
        /// keychain item isn’t part of an access group for that item, Keychain Services returns an error code.
        /// </summary>
        IEnumerable<string> KeychainAccessGroups { get; set; }

        string TeamIdentifier { get; set; }

        IEnumerable<string> AssociatedDomains { get; set; }

        bool? AppSandbox { get; set; }

        IEnumerable<string> ApplicationGroups { get; set; }

        bool? MoviesReadOnly { get; set; }

        bool? MoviesReadWrite { get; set; }

        bool? MusicReadOnly { get; set; }

        bool? MusicReadWrite { get; set; }

        bool? PicturesReadOnly { get; set; }

        bool? PicturesReadWrite { get; set; }

        bool? AudioVideoBridging { get; set; }

        bool? Bluetooth { get; set; }

        bool? Camera { get; set; }

        bool? Firewire { get; set; }

        bool? Microphone { get; set; }

        bool? Serial { get; set; }

        bool? Usb { get; set; }

        bool? DownloadsReadWrite { get; set; }

        bool? BookmarksAppScope { get; set; }

        bool? BookmarksDocumentScope { get; set; }

        bool? UserSelectedFilesReadOnly { get; set; }

        bool? UserSelectedFilesReadWrite { get; set; }

        bool? UserSelectedFilesExecutable { get; set; }

        bool? InheritSecurity { get; set; }

        bool? NetworkClient { get; set; }

        bool? NetworkServer { get; set; }

        bool? AddressBook { get; set; }

        bool? Calendars { get; set; }

        bool? Location { get; set; }

        bool? Print { get; set; }

        bool? ScriptingTargets { get; set; }

        IEnumerable<string> InAppPayments { get; set; }

        IEnumerable<string> NetworkExtensions { get; set; }

        bool? InterAppAudio { get; set; }

        bool? HealthKit { get; set; }

        string iCloudKeyValueStore { get; set; }

        IEnumerable<string> iCloudDocumentStore { get; set; }

        bool? HomeKit { get; set; }

        /// <summary>
        /// Data protection enabled. See https://docs.xamarin.com/guides/ios/platform_features/data_protection/
        /// and https://developer.apple.com/library/ios/documentation/IDEs/Conceptual/AppDistributionGuide/AddingCapabilities/AddingCapabilities.html#//apple_ref/doc/uid/TP40012582-CH26-SW17.
        /// </summary>
        string DefaultDataProtection { get; set; }

        IEnumerable<string> VpnApi { get; set; }

        bool? SiriKit { get; set; }

        /// <summary>
        /// Lists the entitlement keys present, which lets keys with no typed property still be
        /// carried through.
        /// </summary>
        IEnumerable<string> Keys { get; }
    }
}
