/*
 * Sends app package operations to one of several per-OS package factories, chosen by file
 * extension. Each public method first finds the factory through GetByName, which compares
 * extensions without regard to case. It then either rejects the request or forwards the stream or
 * path to that factory. The factory list is copied once in the constructor, so every lookup sees
 * the same set. GetSummary uses Open to read a package's metadata into a separate summary object
 * and then disposes the opened package.
 */
namespace Dalrilor.Common.AppPackages
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    public class AppPackageFactory : IAppPackageFactory
    {
        public AppPackageFactory(IEnumerable<IOsAppPackageFactory> packageFactories)
        {
            if (packageFactories == null)
            {
                throw new ArgumentNullException(nameof(packageFactories));
            }

            // Copying to a list gives later enumerations a fixed snapshot, even if the caller's
            // sequence is lazy or changes afterwards.
            this.PackageFactories = packageFactories != null ? packageFactories.ToList() : null;
        }

        public IEnumerable<IOsAppPackageFactory> PackageFactories { get; private set; }

        public bool IsSupportedExtension(string extension)
        {
            return this.GetByName(extension) != null;
        }

        public bool IsValid(string fileName)
        {
            // Unknown acts as a wildcard: the OS check below is skipped, so any registered factory
            // may accept the file.
            return this.IsValid(fileName, Dalrilor.Primitives.MobileOperatingSystem.Unknown);
        }

        public bool IsValid(string fileName, Dalrilor.Primitives.MobileOperatingSystem operatingSystem)
        {
            if (!File.Exists(fileName))
            {
                return false;
            }

            // Path.GetExtension keeps the leading dot, so "app.ABC" yields ".ABC", which matches a
            // factory whose Extension is ".abc".
            var factory = this.GetByName(Path.GetExtension(fileName));

            if (factory == null)
            {
                return false;
            }

            // A requested OS must equal the OS of the factory chosen by extension, so a file whose
            // extension belongs to another OS is rejected without being opened.
            if (operatingSystem != Dalrilor.Primitives.MobileOperatingSystem.Unknown &&
                operatingSystem != factory.OperatingSystem)
            {
                return false;
            }

            // The file is opened only for the factory's content check and is closed again before
            // the result is returned.
            using (var stream = File.OpenRead(fileName))
            {
                return factory.IsValid(stream);
            }
        }

        public IOsAppPackageFactory GetByName(string extension)
        {
            // SingleOrDefault returns null when no extension matches and throws
            // InvalidOperationException when two factories share an extension ignoring case, so
            // registered extensions must be unique.
            return this.PackageFactories.SingleOrDefault(m => string.Equals(m.Extension, extension, StringComparison.OrdinalIgnoreCase));
        }

        public IAppPackage Open(Stream stream, string extension, bool readOnly)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            if (extension == null)
            {
                throw new ArgumentNullException(nameof(extension));
            }

            var factory = this.GetByName(extension);

            if (factory == null)
            {
                // The message lists every registered extension, joined by ", ", so the caller can
                // see the accepted values.
                var extensions = this.PackageFactories.Select(f => f.Extension).ToArray();
                throw new NotSupportedException("Files with the " + extension + " extension are not supported. Valid, supported extensions are " + string.Join(", ", extensions) + ".");
            }

            return factory.Open(stream, readOnly);
        }

        public IAppPackage Open(string path, bool readOnly)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            // Unlike the stream overload, this takes the extension from the path itself rather
            // than from the caller.
            string extension = Path.GetExtension(path);
            var factory = this.GetByName(extension);

            if (factory == null)
            {
                var extensions = this.PackageFactories.Select(f => f.Extension).ToArray();
                throw new NotSupportedException("Files with the " + extension + " extension are not supported. Valid, supported extensions are " + string.Join(", ", extensions) + ".");
            }

            return factory.Open(path, readOnly);
        }

        public IAppPackage GetSummary(Stream stream, string extension)
        {
            var package = this.Open(stream, extension, readOnly: true);

            // The finally block disposes the package after its properties are read into the
            // summary, even if reading them throws; packages that are not IDisposable are left as
            // they are.
            try
            {
                return new AppPackageSummary()
                {
                    AppId = package.AppId,
                    AppIcon = package.AppIcon,
                    Version = package.Version,
                    VersionDisplayName = package.VersionDisplayName,
                    DisplayName = package.DisplayName,
                    SupportedConfigurations = package.SupportedConfigurations
                };
            }
            finally
            {
                (package as IDisposable)?.Dispose();
            }
        }
    }
}
