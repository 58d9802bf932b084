/*
 * Exercises ApplicationStore over a per-test temporary folder with an IPA factory and an APK
 * factory. It covers adding packages and reading back their ids, versions, icons and supported
 * configurations, and looking up and removing versions along with the change events these raise.
 * It also covers rejecting files that are neither kind, and reading entitlements and requirements
 * from a stored IPA's signature. Package bytes come from TestPackages, and a second store opened
 * on the same folder shows that added packages persist on disk.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dalrilor.Common.Android;
using Dalrilor.Common.AppPackages;
using Dalrilor.iOS.Apps;
using Dalrilor.iOS.CodeSigning;
using Dalrilor.Primitives;
using Dalrilor.Runtime.ApplicationStorage;
using Xunit;

namespace Dalrilor.WebDriver.Tests.Apps
{
    public class ApplicationStoreTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder, which
        /// Dispose deletes recursively afterwards.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "appstore-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(this.folder))
            {
                Directory.Delete(this.folder, true);
            }
        }

        /// <summary>
        /// Both factories are passed, so one store accepts IPA and APK files alike. A fresh store
        /// over the same folder reads back what an earlier one stored.
        /// </summary>
        private ApplicationStore NewStore() =>
            new ApplicationStore(this.folder, new AppPackageFactory(new IOsAppPackageFactory[] { new IpaPackageFactory(), new ApkPackageFactory() }));

        [Fact]
        public async Task AddAsync_StoresIpaAndApk_AndListsThemWithIdsVersionsAndIcons()
        {
            var store = this.NewStore();

            var ipa = await store.AddAsync(new MemoryStream(TestPackages.Ipa()), "Store.ipa");
            var apkBytes = TestPackages.Apk();
            var apk = await store.AddAsync(new MemoryStream(apkBytes), "Droid.apk");

            Assert.Equal(("com.example.store", "42", "1.2"), (ipa.AppId, ipa.Version, ipa.VersionDisplayName));
            Assert.Equal(MobileOperatingSystem.iOS, ipa.SupportedConfigurations.OperatingSystem);
            Assert.Equal(CpuType.ARM64, ipa.SupportedConfigurations.CpuType);
            Assert.Equal(("com.example.droid", "7", "1.5"), (apk.AppId, apk.Version, apk.VersionDisplayName));
            // The minSdkVersion of 21 in the APK manifest becomes OS version 5.0.
            Assert.Equal(new Version(5, 0), apk.SupportedConfigurations.OperatingSystemVersion);
            Assert.Equal(TestPackages.Icon, ipa.AppIcon.Data);
            // A fractional size is a size: the tallest candidate is picked by it, and the name survives.
            var tabletIcon = IconFormat.Parse("Icon-83.5@2x~ipad.png");
            // 83.5 at @2x gives the asserted height of 167.
            Assert.Equal((167d, "Icon-83.5@2x~ipad.png"), (tabletIcon.ActualHeight, tabletIcon.FileName));
            // A name with no extension gets .png appended.
            Assert.Equal("Icon-83.5.png", IconFormat.Parse("Icon-83.5").FileName);
            Assert.Equal(TestPackages.Icon, apk.AppIcon.Data); // @7F020000 resolved through resources.arsc
            Assert.Equal(apkBytes, File.ReadAllBytes(apk.AppPath));

            // Without an icon in Info.plist the embedded default icon is used.
            var plain = await store.AddAsync(new MemoryStream(TestPackages.Ipa("43", withIcon: false)), "Store.ipa");
            Assert.Equal(System.Drawing.Imaging.ImageFormat.Png, plain.AppIcon.Format);
            Assert.NotEmpty(plain.AppIcon.Data);
            // Removing version 43 leaves only version 42 of the IPA, so the listing below holds
            // exactly two apps.
            await store.RemoveAppAsync(MobileOperatingSystem.iOS, "com.example.store", "43");

            // A new store over the same folder reads the packages back.
            var listed = this.NewStore().ListApps().OrderBy(a => a.AppId).ToArray();
            Assert.Equal(new[] { "com.example.droid", "com.example.store" }, listed.Select(a => a.AppId));
            // Sorted by id, com.example.droid comes first, so index 1 is the IPA, whose icon comes
            // from its Info.plist entry.
            Assert.Equal(TestPackages.Icon, listed[1].AppIcon.Data);
        }

        [Fact]
        public async Task GetAppAsync_FindsByOsIdAndVersion_AndRemoveAppAsyncDeletesTheVersion()
        {
            var store = this.NewStore();
            var events = new List<NotifyCollectionChangedAction>();
            // Records each change action so that the order of adds, replace and remove can be
            // checked at the end.
            store.CollectionChanged += (s, e) => events.Add(e.Action);

            await store.AddAsync(new MemoryStream(TestPackages.Ipa("9")), "Store.ipa");
            var latest = await store.AddAsync(new MemoryStream(TestPackages.Ipa("10")), "Store.ipa");
            // Adding version 10 a second time replaces the stored entry and raises Replace instead
            // of Add.
            await store.AddAsync(new MemoryStream(TestPackages.Ipa("10")), "Store.ipa");

            // Without a version the lookup returns the newest one, 10. The right id under the
            // wrong OS returns null.
            Assert.Equal("10", (await store.GetAppAsync(MobileOperatingSystem.iOS, "com.example.store")).Version);
            Assert.Equal("9", (await store.GetAppAsync(MobileOperatingSystem.iOS, "com.example.store", "9")).Version);
            Assert.Null(await store.GetAppAsync(MobileOperatingSystem.Android, "com.example.store", "9"));

            await store.RemoveAppAsync(MobileOperatingSystem.iOS, "com.example.store", "10");

            // Removal deletes the package file from disk, not only the listed entry.
            Assert.False(File.Exists(latest.AppPath));
            Assert.Equal(new[] { "9" }, store.ListApps().Select(a => a.Version));
            Assert.Equal(new[] { NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Replace, NotifyCollectionChangedAction.Remove }, events);
        }

        [Fact]
        public async Task AddAsync_RejectsAFileThatIsNeitherAnIpaNorAnApk()
        {
            var store = this.NewStore();
            byte[] zip = TestPackages.Zip(("readme.txt", new byte[] { 1 }));

            // An unknown extension fails with NotSupportedException, while a known extension over
            // the wrong contents fails with InvalidDataException.
            await Assert.ThrowsAsync<NotSupportedException>(() => store.AddAsync(new MemoryStream(zip), "archive.zip"));
            await Assert.ThrowsAsync<InvalidDataException>(() => store.AddAsync(new MemoryStream(zip), "fake.ipa"));
            await Assert.ThrowsAsync<InvalidDataException>(() => store.AddAsync(new MemoryStream(zip), "fake.apk"));

            Assert.Empty(store.ListApps());
            // None of the failed adds leaves anything behind in the store folder.
            Assert.Empty(Directory.GetFileSystemEntries(this.folder));
        }

        [Fact]
        public async Task StoredIpa_EntitlementsAndRequirementsComeFromItsSignature()
        {
            var app = await this.NewStore().AddAsync(new MemoryStream(TestPackages.Ipa()), "Store.ipa");

            using (var package = (IIpaPackage)new IpaPackageFactory().Open(app.AppPath, true))
            {
                // The entitlements blob from the executable's signature is parsed as a property
                // list; its values are the ones TestPackages.MachO writes.
                var entitlements = new Entitlements(new MemoryStream(package.GetEntitlements(null)), true);

                Assert.Equal("TEAM123.com.example.store", entitlements.ApplicationIdentifier);
                Assert.True(entitlements.GetTaskAllow);
                Assert.Equal("designated => identifier \"com.example.store\" and anchor apple generic", package.GetRequirements(null));
            }
        }
    }
}
