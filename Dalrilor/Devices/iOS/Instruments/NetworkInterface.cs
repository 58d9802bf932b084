using Claunia.PropertyList;
using Microsoft.Extensions.Logging;
using Dalrilor.Common.IO;
using Dalrilor.Devices.iOS.Instruments;
using Dalrilor.Primitives;

#nullable enable
namespace Dalrilor.Devices.iOS.Instruments
{
    /// <summary>
    /// Represents a network interface.
    /// </summary>
    internal class NetworkInterface
    {
        /// <summary>
        /// Gets or sets the name of the network interface.
        /// </summary>
        public string? Name { get; set; }

        /// <summary>
        /// Gets or sets the description of the network interface.
        /// </summary>
        public string? Description { get; set; }

        /// <inheritdoc/>
        public override string ToString()
        {
            // A null Name or Description is formatted as empty, so this never throws; for example
            // "en0 (Wi-Fi)".
            return $"{this.Name} ({this.Description})";
        }
    }
}
#nullable restore
