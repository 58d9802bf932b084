using Dalrilor.Primitives;
using System;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Encapsulate parameters used when calling <see cref="IDeviceProvider.RunApplication(RunApplicationDetails, System.Threading.CancellationToken)"/>
    /// </summary>
    public class RunApplicationDetails
    {
        /// <summary>
        /// Gets or sets the unique ID of the device provider.
        /// </summary>
        public Guid ProviderId { get; set; }

        /// <summary>
        /// Gets or sets the ID of the device on which to start the application.
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// Gets or sets the endpoints to which the connection is made from the device.
        /// </summary>
        public IRunningAppConnectionInfo EndPoints { get; set; }

        /// <summary>
        /// Gets or sets the type of application run.
        /// </summary>
        public ApplicationType ApplicationType { get; set; }

        /// <summary>
        /// Gets or sets the ID of the application to run.
        /// </summary>
        public string AppId { get; set; }

        /// <summary>
        /// Gets or sets the version of the application to run.
        /// </summary>
        public string AppVersion { get; set; }
    }
}
