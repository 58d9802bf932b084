using Dalrilor.Common.Android;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Represents an application which is deployed to, and installed on, a device.
    /// </summary>
    /// <remarks>
    /// The term 'deployable' refers to the specific version that some related tools
    /// deploy, then automate.
    /// </remarks>
    public interface IDeployedApp : IApplication
    {
        /// <summary>
        /// When false, GetInstalledApplication cannot copy this app's package from the device.
        /// </summary>
        bool CanDownloadFromDevice { get; }

        /// <summary>
        /// Compared with IAutomationOrchestrator.CurrentTestServerVersionNumber to decide whether
        /// the server should be redeployed.
        /// </summary>
        string TestServerVersion { get; }

        /// <summary>
        /// The path of the installed executable on the device, not on the host.
        /// </summary>
        string ExecutablePath { get; }
    }
}
