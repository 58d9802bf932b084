using Dalrilor.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrilor.Devices.iOS
{
    /// <summary>
    /// Provides access to the port forwardings of an iOS device attached to an OSX or Linux machine.
    /// </summary>
    /// <remarks>
    /// On Windows, the port forwarding feature of usbmuxd is not supported.
    /// </remarks>
    public class PortForwardManager : IPortForwardManager
    {
        /// <summary>
        /// Uses the shared process enumerator; the second constructor lets tests inject one.
        /// </summary>
        public PortForwardManager()
            : this(RunningProcessEnumerator.Instance)
        {
        }

        public PortForwardManager(IRunningProcessEnumerator processEnumerator)
        {
            if (processEnumerator == null)
            {
                throw new ArgumentNullException(nameof(processEnumerator));
            }

            this.ProcessEnumerator = processEnumerator;
        }

        public IRunningProcessEnumerator ProcessEnumerator { get; private set; }

        /// <summary>
        /// The proxy path is resolved on every access.
        /// </summary>
        public string ProxyPath => global::iMobileDevice.Utilities.GetProxyPath();

        /// <summary>
        /// Lists all port forwardings that are currently active.
        /// </summary>
        /// <returns>
        /// A list of active port forwardings.
        /// </returns>
        public IEnumerable<PortForward> List()
        {
            // The process list is captured once, so the result reflects the processes present when
            // enumeration starts.
            RunningProcess[] processes = this.ProcessEnumerator.List("iproxy").ToArray();

            foreach (RunningProcess process in processes)
            {
                string[] parts = ProcessExecutor.CommandLineToArgs(process.CommandLine);

                int sourcePort;
                int destinationPort;

                // Only command lines shaped exactly as "iproxy <local> <remote> <udid>" are
                // recognised; other argument layouts are silently ignored.
                if (parts.Length == 4 && int.TryParse(parts[1], out sourcePort) && int.TryParse(parts[2], out destinationPort))
                {
                    string udid = parts[3];

                    // Only 40-character alphanumeric identifiers are accepted. Longer or
                    // hyphenated identifiers are skipped.
                    if (udid.Length == 40 && udid.All(c => char.IsLetterOrDigit(c)))
                    {
                        yield return new PortForward() { LocalPort = sourcePort, RemotePort = destinationPort, Udid = udid, ProcessId = process.ProcessId };
                    }
                }
            }
        }
    }
}
