namespace Dalrilor.Runtime.ApplicationStorage
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using Dalrilor.Common;
    using Dalrilor.Common.AppPackages;
    using Dalrilor.Primitives;

    /// <summary>
    /// An <see cref="IApplicationStore"/> that keeps the packages in a folder, one file a version:
    /// <c>&lt;folder&gt;/&lt;operating system&gt;/&lt;app id&gt;/&lt;version&gt;/&lt;file name&gt;</c>.
    /// The list is read from the folder on first use (and again after <see cref="ResetAsync"/>)
    /// and kept in memory with the icons.
    /// </summary>
    public class ApplicationStore : IApplicationStore
    {
        private readonly object syncRoot = new object();
        private readonly IAppPackageFactory appPackageFactory;
        private List<App> apps;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationStore"/> class, which keeps the
        /// packages in the <c>Apps</c> folder of <see cref="ISettings.LocalAppData"/>.
        /// </summary>
        /// <param name="settings">
        /// The settings of the program.
        /// </param>
        /// <param name="appPackageFactory">
        /// Reads the packages (IPA and APK files).
        /// </param>
        public ApplicationStore(ISettings settings, IAppPackageFactory appPackageFactory)
            : this(Path.Combine((settings ?? throw new ArgumentNullException(nameof(settings))).LocalAppData, "Apps"), appPackageFactory)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationStore"/> class.
        /// </summary>
        /// <param name="folder">
        /// The folder in which the packages are kept.
        /// </param>
        /// <param name="appPackageFactory">
        /// Reads the packages (IPA and APK files).
        /// </param>
        public ApplicationStore(string folder, IAppPackageFactory appPackageFactory)
        {
            this.Folder = folder ?? throw new ArgumentNullException(nameof(folder));
            this.appPackageFactory = appPackageFactory ?? throw new ArgumentNullException(nameof(appPackageFactory));
        }

        /// <inheritdoc/>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Gets the folder in which the packages are kept.
        /// </summary>
        public string Folder { get; }

        /// <inheritdoc/>
        public IEnumerable<App> ListApps()
        {
            lock (this.syncRoot)
            {
                return this.GetApps().ToArray();
            }
        }

        /// <inheritdoc/>
        public Task<IEnumerable<App>> ListAppsAsync()
        {
            return Task.Run(() => this.ListApps());
        }

        /// <inheritdoc/>
        public Task ResetAsync()
        {
            lock (this.syncRoot)
            {
                this.apps = null;
            }

            this.CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public Task<App> GetAppAsync(MobileOperatingSystem operatingSystem, string appId)
        {
            return this.GetAppAsync(operatingSystem, appId, null);
        }

        /// <inheritdoc/>
        public Task<App> GetAppAsync(MobileOperatingSystem operatingSystem, string appId, string version)
        {
            return Task.Run(() =>
            {
                lock (this.syncRoot)
                {
                    // Without a version the latest one is returned.
                    return this.Find(operatingSystem, appId, version)
                        .OrderByDescending(a => a.Version, VersionComparer.Instance)
                        .FirstOrDefault();
                }
            });
        }

        /// <inheritdoc/>
        public Task RemoveAppAsync(MobileOperatingSystem operatingSystem, string appId, string version = null)
        {
            return Task.Run(() => this.RemoveApp(operatingSystem, appId, version));
        }

        /// <inheritdoc/>
        public void RemoveApp(MobileOperatingSystem operatingSystem, string appId, string version = null)
        {
            App[] removed;

            lock (this.syncRoot)
            {
                removed = this.Find(operatingSystem, appId, version).ToArray();

                foreach (App app in removed)
                {
                    Directory.Delete(Path.GetDirectoryName(app.AppPath), true);
                    this.apps.Remove(app);
                }
            }

            foreach (App app in removed)
            {
                this.CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, app));
            }
        }

        /// <inheritdoc/>
        public Task<App> AddAsync(Stream stream, string fileName)
        {
            return Task.Run(() => this.Add(stream, fileName));
        }

        /// <inheritdoc/>
        public App Add(Stream stream, string fileName)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            // Only the name is kept; a client-sent path never chooses the folder.
            fileName = Path.GetFileName(fileName);

            // The package is copied next to the store first (from its start, if the stream can
            // seek), so it is read and then moved without a second copy.
            Directory.CreateDirectory(this.Folder);
            string uploadPath = Path.Combine(this.Folder, Guid.NewGuid().ToString("N") + ".upload");

            if (stream.CanSeek)
            {
                stream.Position = 0;
            }

            using (FileStream file = File.Create(uploadPath))
            {
                stream.CopyTo(file);
            }

            App app;
            App replaced;

            try
            {
                IAppPackage summary;

                using (FileStream file = File.OpenRead(uploadPath))
                {
                    summary = this.appPackageFactory.GetSummary(file, Path.GetExtension(fileName));
                }

                string folder = Path.Combine(
                    this.Folder,
                    summary.SupportedConfigurations.OperatingSystem.ToString(),
                    ToFolderName(summary.AppId),
                    ToFolderName(summary.Version));

                lock (this.syncRoot)
                {
                    replaced = this.Find(summary.SupportedConfigurations.OperatingSystem, summary.AppId, summary.Version).SingleOrDefault();

                    if (Directory.Exists(folder))
                    {
                        Directory.Delete(folder, true);
                    }

                    Directory.CreateDirectory(folder);
                    File.Move(uploadPath, Path.Combine(folder, fileName));

                    app = ToApp(summary, Path.Combine(folder, fileName));

                    if (replaced != null)
                    {
                        this.apps[this.apps.IndexOf(replaced)] = app;
                    }
                    else
                    {
                        this.apps.Add(app);
                    }
                }
            }
            finally
            {
                if (File.Exists(uploadPath))
                {
                    File.Delete(uploadPath);
                }
            }

            this.CollectionChanged?.Invoke(
                this,
                replaced != null
                    ? new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, app, replaced)
                    : new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, app));

            return app;
        }

        private static App ToApp(IAppPackage package, string path)
        {
            return new App()
            {
                AppId = package.AppId,
                Version = package.Version,
                VersionDisplayName = package.VersionDisplayName,
                AppPath = path,
                AppIcon = package.AppIcon,
                SupportedConfigurations = package.SupportedConfigurations,
            };
        }

        private static string ToFolderName(string value)
        {
            string name = string.Concat((value ?? string.Empty).Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
            return name.Length == 0 || name == "." || name == ".." ? "_" : name;
        }

        /// <summary>
        /// Finds the apps of an operating system and app id, and of a version unless it is
        /// <c>null</c>. Must be called under the lock.
        /// </summary>
        private IEnumerable<App> Find(MobileOperatingSystem operatingSystem, string appId, string version)
        {
            return this.GetApps().Where(a =>
                a.SupportedConfigurations.OperatingSystem == operatingSystem
                && string.Equals(a.AppId, appId, StringComparison.Ordinal)
                && (version == null || string.Equals(a.Version, version, StringComparison.Ordinal)));
        }

        /// <summary>
        /// Gets the list, reading it from the folder if needed. Must be called under the lock.
        /// </summary>
        private List<App> GetApps()
        {
            if (this.apps != null)
            {
                return this.apps;
            }

            var list = new List<App>();

            if (Directory.Exists(this.Folder))
            {
                // Packages sit three folders deep: operating system, app id, version.
                foreach (string versionFolder in Directory.GetDirectories(this.Folder).SelectMany(Directory.GetDirectories).SelectMany(Directory.GetDirectories))
                {
                    foreach (string path in Directory.GetFiles(versionFolder))
                    {
                        try
                        {
                            using (FileStream file = File.OpenRead(path))
                            {
                                list.Add(ToApp(this.appPackageFactory.GetSummary(file, Path.GetExtension(path)), path));
                            }
                        }
                        catch (Exception e) when (e is IOException || e is InvalidDataException || e is NotSupportedException || e is UnauthorizedAccessException)
                        {
                            // A file that is not a readable package is left out of the list.
                        }
                    }
                }
            }

            this.apps = list;
            return list;
        }

        /// <summary>
        /// Orders versions by their numbers when both are dotted numbers, else by ordinal text.
        /// </summary>
        private class VersionComparer : IComparer<string>
        {
            public static readonly VersionComparer Instance = new VersionComparer();

            public int Compare(string x, string y)
            {
                if (System.Version.TryParse(x, out Version a) && System.Version.TryParse(y, out Version b))
                {
                    return a.CompareTo(b);
                }

                if (int.TryParse(x, out int i) && int.TryParse(y, out int j))
                {
                    return i.CompareTo(j);
                }

                return string.CompareOrdinal(x, y);
            }
        }
    }
}
