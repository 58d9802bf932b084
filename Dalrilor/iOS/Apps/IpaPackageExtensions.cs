using Dalrilor.Common.Zip;
using System;

namespace Dalrilor.iOS.Apps
{
    /// <summary>
    /// Contains extension methods for the <see cref="IpaPackage"/> class. These methods are specific
    /// for Dalrilor and are not available in the general case.
    /// </summary>
    public static class IpaPackageExtensions
    {
        /// <summary>
        /// Gets the package build of the test package.
        /// </summary>
        /// <param name="package">
        /// The test package to query.
        /// </param>
        /// <returns>
        /// A value that uniquely identifies the build of the test package.
        /// </returns>
        public static Guid GetTestPackageBuild(this IIpaPackage package)
        {
            if (package == null)
            {
                throw new ArgumentNullException(nameof(package));
            }

            // Each getter reparses Info.plist from the archive, so it sees edits made by the
            // setters below.
            using (var stream = package.OpenFile(SpecialFile.Info, EntryOpenOptions.Read))
            {
                var listEntry = new DalrilorPropertyList(stream);
                // The value's format and defaults are decided by DalrilorPropertyList.
                return listEntry.TestPackageBuild;
            }
        }

        /// <summary>
        /// Gets the provisioning profile of the test package.
        /// </summary>
        /// <param name="package">
        /// The test package to query.
        /// </param>
        /// <returns>
        /// A value that uniquely identifies the provisioning profile of the test package.
        /// </returns>
        public static Guid GetProvisioningProfileId(this IIpaPackage package)
        {
            if (package == null)
            {
                throw new ArgumentNullException(nameof(package));
            }

            using (var stream = package.OpenFile(SpecialFile.Info, EntryOpenOptions.Read))
            {
                var listEntry = new DalrilorPropertyList(stream);
                // Reparses Info.plist; the result is independent of any cached property lists on
                // the package.
                return listEntry.ProvisioningProfileId;
            }
        }

        /// <summary>
        /// Reads the recording prestart setting of a test package.
        /// </summary>
        /// <param name="package">
        /// The test package to query.
        /// </param>
        /// <returns>
        /// The recording prestart setting of the package.
        /// </returns>
        public static bool GetRecordingPrestart(this IIpaPackage package)
        {
            if (package == null)
            {
                throw new ArgumentNullException(nameof(package));
            }

            using (var stream = package.OpenFile(SpecialFile.Info, EntryOpenOptions.Read))
            {
                var listEntry = new DalrilorPropertyList(stream);
                // Reparses Info.plist on each call, so the result reflects the latest save.
                return listEntry.RecordingPrestart;
            }
        }

        /// <summary>
        /// Sets the recording prestart setting of a test package.
        /// </summary>
        /// <param name="package">
        /// The test package to change.
        /// </param>
        /// <param name="prestart">
        /// The recording prestart setting of the package.
        /// </param>
        public static void SetRecordingPrestart(this IIpaPackage package, bool prestart)
        {
            if (package == null)
            {
                throw new ArgumentNullException(nameof(package));
            }

            // ReadWrite is needed so Save can write back into the same entry; a read-only package
            // is expected to fail here.
            using (var stream = package.OpenFile(SpecialFile.Info, EntryOpenOptions.ReadWrite))
            {
                var listEntry = new DalrilorPropertyList(stream, readOnly: false);
                listEntry.RecordingPrestart = prestart;
                // Save writes through the open entry stream; cached property lists on the package
                // are not refreshed.
                listEntry.Save();
            }
        }

        /// <summary>
        /// Sets the package build of the test package.
        /// </summary>
        /// <param name="package">
        /// The test package to change.
        /// </param>
        /// <param name="packageBuild">
        /// A value that uniquely identifies the build of the test package.
        /// </param>
        public static void SetTestPackageBuild(this IIpaPackage package, Guid packageBuild)
        {
            if (package == null)
            {
                throw new ArgumentNullException(nameof(package));
            }

            using (var stream = package.OpenFile(SpecialFile.Info, EntryOpenOptions.ReadWrite))
            {
                var listEntry = new DalrilorPropertyList(stream, readOnly: false);
                listEntry.TestPackageBuild = packageBuild;
                // Changes only this marker; the other Info.plist keys are kept as parsed.
                listEntry.Save();
            }
        }

        /// <summary>
        /// Sets the provisioning profile of the test package.
        /// </summary>
        /// <param name="package">
        /// The test package to change.
        /// </param>
        /// <param name="provisioningProfileId">
        /// A value that uniquely identifies the provisioning profile of the test package.
        /// </param>
        public static void SetProvisioningProfileId(this IIpaPackage package, Guid provisioningProfileId)
        {
            if (package == null)
            {
                throw new ArgumentNullException(nameof(package));
            }

            using (var stream = package.OpenFile(SpecialFile.Info, EntryOpenOptions.ReadWrite))
            {
                var listEntry = new DalrilorPropertyList(stream, readOnly: false);
                listEntry.ProvisioningProfileId = provisioningProfileId;
                // Same read, change and save pattern as the other setters, through the same entry
                // stream.
                listEntry.Save();
            }
        }

        /// <summary>
        /// Sets the git commit hash of the dylib inside the test package.
        /// </summary>
        /// <param name="package">
        /// The test package to change.
        /// </param>
        /// <param name="commitHash">
        /// The git commit hash of the dylib.
        /// </param>
        public static void SetDylibCommitHash(this IIpaPackage package, string commitHash)
        {
            if (package == null)
            {
                throw new ArgumentNullException(nameof(package));
            }

            // Null is rejected here, unlike the Guid setters, which cannot receive null.
            if (commitHash == null)
            {
                throw new ArgumentNullException(nameof(commitHash));
            }

            using (var stream = package.OpenFile(SpecialFile.Info, EntryOpenOptions.ReadWrite))
            {
                var listEntry = new DalrilorPropertyList(stream, readOnly: false);
                listEntry.DylibCommitHash = commitHash;
                // Writes the hash as given; its format is not checked.
                listEntry.Save();
            }
        }
    }
}
