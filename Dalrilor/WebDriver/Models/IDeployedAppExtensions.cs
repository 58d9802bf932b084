/*
 * Converts a deployed app interface into a Runtime.App object by copying its five app fields.
 */
namespace Dalrilor.WebDriver.Models
{
    using Dalrilor.Runtime;

    public static class IDeployedAppExtensions
    {
        public static App ToApp(this IDeployedApp app)
        {
            // Returns null for null input instead of throwing, unlike the CopyFrom methods in this
            // namespace.
            if (app == null)
            {
                return null;
            }

            return new Runtime.App()
            {
                AppId = app.AppId,
                Version = app.Version,
                VersionDisplayName = app.VersionDisplayName,
                TestServerVersion = app.TestServerVersion,
                CanDownloadFromDevice = app.CanDownloadFromDevice,
            };
        }
    }
}
