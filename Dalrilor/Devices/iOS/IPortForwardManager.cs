using System.Collections.Generic;

namespace Dalrilor.Devices.iOS
{
    /// <summary>
    /// Provides access to the port forwardings of the iOS devices attached to this machine.
    /// </summary>
    public interface IPortForwardManager
    {
        /// <summary>
        /// Gets the path to the proxy program which forwards the ports.
        /// </summary>
        string ProxyPath { get; }

        /// <summary>
        /// Lists all port forwardings that are currently active.
        /// </summary>
        /// <returns>
        /// A list of active port forwardings.
        /// </returns>
        IEnumerable<PortForward> List();
    }
}
