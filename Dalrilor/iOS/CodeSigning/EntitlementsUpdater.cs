using Dalrilor.iOS.Apps;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dalrilor.iOS.CodeSigning
{
    internal static class EntitlementsUpdater
    {
        private const string TokenAccessGroup = "com.apple.token";

        /// <summary>
        /// Updates entitlements with information from the provisioning profile.
        /// </summary>
        /// <param name="entitlementData">Existing entitlements embedded in the application (e.g. the output of <see cref="Codesign.GetEntitlements(string)" />.</param>
        /// <param name="profile">The provisioning profile for which to sign the application.</param>
        /// <returns>A new set of entitlement for
        /// the application bundle.</returns>
        public static byte[] UpdateEntitlementsWithProvisioningProfile(byte[] entitlementData, SignedProvisioningProfile profile)
        {
            if (profile == null)
            {
                throw new ArgumentNullException(nameof(profile));
            }

            // Null entitlement data is rejected by the overload this calls.
            return UpdateEntitlementsWithProvisioningProfile(entitlementData, profile.Profile);
        }

        /// <summary>
        /// Updates entitlements with information from the provisioning profile.
        /// </summary>
        /// <param name="entitlementsData">Existing entitlements embedded in the application (e.g. the output of <see cref="Codesign.GetEntitlements(string)" />.</param>
        /// <param name="provisioningProfile">The provisioning profile for which to sign the application.</param>
        /// <returns>A new set of entitlement for
        /// the application bundle.</returns>
        public static byte[] UpdateEntitlementsWithProvisioningProfile(byte[] entitlementsData, IProvisioningProfile provisioningProfile)
            => UpdateEntitlementsWithProvisioningProfile(entitlementsData, provisioningProfile, true);

        /// <summary>
        /// Updates entitlements with information from the provisioning profile.
        /// </summary>
        /// <param name="entitlementsData">Existing entitlements embedded in the application (e.g. the output of <see cref="Codesign.GetEntitlements(string)" />.</param>
        /// <param name="provisioningProfile">The provisioning profile for which to sign the application.</param>
        /// <param name="removeInvalidEntitlements">
        /// <b>True</b> if entitlements which could prevent the application from being installed should be removed.
        /// </param>
        /// <returns>A new set of entitlement for
        /// the application bundle.</returns>
        public static byte[] UpdateEntitlementsWithProvisioningProfile(byte[] entitlementsData, IProvisioningProfile provisioningProfile, bool removeInvalidEntitlements)
        {
            if (entitlementsData == null)
            {
                throw new ArgumentNullException(nameof(entitlementsData));
            }

            if (provisioningProfile == null)
            {
                throw new ArgumentNullException(nameof(provisioningProfile));
            }

            using (var updatedEntitlements = new MemoryStream())
            {
                Entitlements entitlements = null;
                var profileEntitlements = provisioningProfile.Entitlements;

                // When the embedded entitlements are empty, a new set of entitlements is
                // created from the application identifier and keychain access groups of the profile.
                if (entitlementsData.Length > 0)
                {
                    // The embedded bytes are copied into the stream that is later returned, so the
                    // caller's array is never modified.
                    updatedEntitlements.Write(entitlementsData, 0, entitlementsData.Length);
                    updatedEntitlements.Seek(0, SeekOrigin.Begin);

                    // Parsed from the start of the stream, hence the seek above.
                    entitlements = new Entitlements(updatedEntitlements, false);
                    var appIdentifier = UpdateApplicationIdentifier(
                        entitlements.ApplicationIdentifier,
                        profileEntitlements.ApplicationIdentifier);
                    if (appIdentifier != null)
                    {
                        entitlements.ApplicationIdentifier = appIdentifier;
                    }

                    // Groups that cannot be mapped to a profile wildcard are dropped here, and the
                    // token group is dropped as well.
                    entitlements.KeychainAccessGroups =
                        UpdateKeychainAccessGroups(entitlements.KeychainAccessGroups.ToArray(),
                            profileEntitlements.KeychainAccessGroups.ToArray());
                }
                else
                {
                    entitlements = Entitlements.Create();
                    entitlements.Stream = updatedEntitlements;

                    entitlements.ApplicationIdentifier = profileEntitlements.ApplicationIdentifier;
                    entitlements.KeychainAccessGroups = new List<string>(profileEntitlements.KeychainAccessGroups);
                }

                // Compared before the team identifier is overwritten below; afterwards both would
                // always be equal.
                var teamIdentifierMatches = profileEntitlements.TeamIdentifier == entitlements.TeamIdentifier;

                // The GetTaskAllow key is special - it must always match the value in the
                // provisioning profile.
                entitlements.GetTaskAllow = profileEntitlements.GetTaskAllow;

                // The team identifier is a special case. It really is a hard requirement that
                // it must match the provisioning profile.
                entitlements.TeamIdentifier = profileEntitlements.TeamIdentifier;

                entitlements.BetaReportsActive = profileEntitlements.BetaReportsActive;

                entitlements.ApsEnvironment = profileEntitlements.ApsEnvironment;

                // Domains and groups are only copied from the profile when the team matched, and
                // cleared otherwise, so that another team's values never carry over.
                if (removeInvalidEntitlements)
                {
                    RemoveNoniOSKeys(entitlements);

                    if (teamIdentifierMatches)
                    {
                        // An empty list in the profile leaves the embedded value untouched rather
                        // than clearing it.
                        if (profileEntitlements.AssociatedDomains.Count() > 0)
                        {
                            entitlements.AssociatedDomains = profileEntitlements.AssociatedDomains;
                        }

                        if (profileEntitlements.ApplicationGroups.Count() > 0)
                        {
                            entitlements.ApplicationGroups = profileEntitlements.ApplicationGroups;
                        }
                    }
                    else
                    {
                        entitlements.AssociatedDomains = null;
                        entitlements.ApplicationGroups = null;
                    }
                }

                // Check to see if the updated entitlements contain a key which is not present
                // in the provisioning profile.
                var profileKeys = profileEntitlements.Keys.ToList();
                // Taken after every update and removal above, so that only keys the signer could
                // not reconcile with the profile cause the failure.
                var entitlementKeys = entitlements.Keys.ToList();
                var missingKeys = entitlementKeys.Except(profileKeys).ToList();

                if (missingKeys.Count > 0)
                {
                    throw new EntitlementsException("The embedded entitlements for application " + entitlements.ApplicationIdentifier + " contains the keys " + string.Join(", ", missingKeys) + " which are not present in the provisioning profile.", missingKeys);
                }

                // Make sure the latest version of the plist is written to the
                // stream before we close it.
                entitlements.Save();

                // Must follow Save, or the array would miss the latest changes to the plist.
                return updatedEntitlements.ToArray();
            }
        }

        /// <summary>
        /// Updates the application identifier with the correct prefix.
        /// </summary>
        /// <param name="embeddedApplicationIdentifier">The embedded application identifier.</param>
        /// <param name="profileApplicationIdentifier">The application identifier as specified in the provisioning profile.</param>
        /// <returns>An updated application identifier.</returns>
        /// <remarks>
        ///   <para>If the application identifier in the provisioning profile is a wildcard,
        /// the seed of the embedded application identifier is replaced with the seed of the profile;
        /// else the application identifier of the profile is used.</para>
        ///   <para>
        /// More information: http://developer.apple.com/library/ios/#documentation/General/Reference/InfoPlistKeyReference/Articles/AboutInformationPropertyListFiles.html
        ///   </para>
        /// </remarks>
        public static string? UpdateApplicationIdentifier(string? embeddedApplicationIdentifier, string profileApplicationIdentifier)
        {
            // Null or empty input takes the profile identifier unchanged, wildcard or not.
            if (string.IsNullOrEmpty(embeddedApplicationIdentifier))
            {
                return profileApplicationIdentifier;
            }

            var identifierToUpdate = ApplicationIdentifier.Parse(embeddedApplicationIdentifier!);
            var updatedApplicationIdentifier = ApplicationIdentifier.Parse(profileApplicationIdentifier);

            // For example, embedded SEED1.com.x with profile SEED2.* gives SEED2.com.x.
            if (updatedApplicationIdentifier.IsWildcard)
            {
                identifierToUpdate.Seed = updatedApplicationIdentifier.Seed;
                return identifierToUpdate.ToString();
            }

            // If the profile application identifier is not a wildcard, the embedded
            // application identifier cannot be updated and the profile's one is used.
            return profileApplicationIdentifier;
        }

        /// <summary>
        /// Updates the keychain access groups.
        /// </summary>
        /// <param name="embeddedKeychainAccessGroups">Embedded entitlements.</param>
        /// <param name="profileKeychainAccessGroups">Access groups specified in the provisioning profile.</param>
        /// <returns>A list of updated keychain access groups..</returns>
        /// <remarks>
        /// An access group is kept as is when the profile contains a wildcard with the same seed;
        /// otherwise the seed of the first wildcard in the profile is used.
        /// </remarks>
        public static IEnumerable<string> UpdateKeychainAccessGroups(IEnumerable<string> embeddedKeychainAccessGroups, IEnumerable<string> profileKeychainAccessGroups)
        {
            // Both sequences are lazy and reparsed on every use; the token group is left out of
            // both, so it never appears in the result.
            var keychainAccessGroups = embeddedKeychainAccessGroups
                .Where(g => g != TokenAccessGroup).Select(s => ApplicationIdentifier.Parse(s)).Where(ag => ag != null);
            var profileAccessGroups = profileKeychainAccessGroups
                .Where(g => g != TokenAccessGroup).Select(s => ApplicationIdentifier.Parse(s)).Where(ag => ag != null);

            foreach (var accessGroup in keychainAccessGroups)
            {
                // A group whose seed matches a profile wildcard is kept unchanged; otherwise it
                // takes the seed of the first wildcard, and with no wildcard at all it is dropped.
                if (profileAccessGroups.Any(p => p.Seed == accessGroup.Seed && p.IsWildcard))
                {
                    yield return accessGroup.ToString();
                }
                else
                {
                    var wildCardGroup = profileAccessGroups.FirstOrDefault(p => p.IsWildcard);
                    if (wildCardGroup != null)
                    {
                        yield return (new ApplicationIdentifier(wildCardGroup.Seed, accessGroup.Identifier)).ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Setting a property to null removes the key, so the check for keys missing from the
        /// profile does not fail on these.
        /// </summary>
        private static void RemoveNoniOSKeys(Entitlements entitlements)
        {
            if (entitlements == null)
            {
                throw new ArgumentNullException(nameof(entitlements));
            }

            // OS X-specific, not allowed in iOS.
            entitlements.AppSandbox = null;

            // OS X-specific, not needed in iOS.
            entitlements.MoviesReadOnly = null;
            entitlements.MoviesReadWrite = null;
            entitlements.MusicReadOnly = null;
            entitlements.MusicReadWrite = null;
            entitlements.PicturesReadOnly = null;
            entitlements.PicturesReadWrite = null;

            entitlements.AudioVideoBridging = null;

            entitlements.Camera = null;
            entitlements.Bluetooth = null;
            entitlements.Firewire = null;
            entitlements.Microphone = null;
            entitlements.Serial = null;
            entitlements.Usb = null;

            // OS X-specific, not allowed in iOS.
            entitlements.DownloadsReadWrite = null;

            // OS X-specific, not needed in iOS.
            entitlements.BookmarksAppScope = null;
            entitlements.BookmarksDocumentScope = null;

            entitlements.UserSelectedFilesReadOnly = null;
            entitlements.UserSelectedFilesReadWrite = null;
            entitlements.UserSelectedFilesExecutable = null;
            entitlements.InheritSecurity = null;

            entitlements.NetworkClient = null;
            entitlements.NetworkServer = null;

            entitlements.AddressBook = null;
            entitlements.Calendars = null;
            entitlements.Location = null;

            // OS X-specific, not allowed in iOS.
            entitlements.Print = null;

            entitlements.ScriptingTargets = null;
        }
    }
}
