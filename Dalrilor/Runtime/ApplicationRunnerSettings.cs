using Dalrilor.Common;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Represents settings which influence the way in which the <see cref="ApplicationRunner"/> can
    /// restart and reinstall the application.
    /// </summary>
    public class ApplicationRunnerSettings : ActiveDataObject
    {
        /// <summary>
        /// Gets or sets a value indicating whether the application should be uninstalled before
        /// being installed again.
        /// </summary>
        public bool ReinstallApplication { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the running application should just be started,
        /// or first stopped before being started again.
        /// </summary>
        public bool RestartApplication { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether any settings stored from a previous run
        /// (such as current login status and authentication tokens)
        /// should be cleared
        /// </summary>
        public bool ClearApplicationSettings { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether all test processes running on mobile devices should be terminated
        /// </summary>
        public bool KillAllTestProcesses { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to validate the property or not
        /// </summary>       
        public bool ValidateProperty { get; set; }
    }
}
