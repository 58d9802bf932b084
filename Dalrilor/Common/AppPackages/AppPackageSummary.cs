/*
 * Plain settable implementation of IAppPackage that holds a package's metadata after the package
 * itself is closed; AppPackageFactory.GetSummary fills it.
 */
namespace Dalrilor.Common.AppPackages
{
    using Dalrilor.Primitives;

    public class AppPackageSummary : IAppPackage
    {
        public string AppId { get; set; }

        public string Version { get; set; }

        public string VersionDisplayName { get; set; }

        public DeviceConfiguration SupportedConfigurations { get; set; }

        public string DisplayName { get; set; }

        public ImageData AppIcon { get; set; }
    }
}
