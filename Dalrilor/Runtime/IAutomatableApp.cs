using Dalrilor.Primitives;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Describes a prepared app as returned by PrepareApp and consumed by DeployApp.
    /// </summary>
    public interface IAutomatableApp
    {
        /// <summary>
        /// Gets the devices for which this application was compiled.
        /// </summary>
        DeviceConfiguration SupportedConfigurations { get; }
    }
}
