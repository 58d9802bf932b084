using Claunia.PropertyList;
using Dalrilor.iOS.Instruments.Archives;
using Dalrilor.Devices.iOS.Instruments;
using Dalrilor.Devices.iOS.Webkit;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.iOS.Instruments.Channels.DeviceInfo
{
    /// <summary>
    /// Request/response queries for device data; it registers no callbacks.
    /// </summary>
    public class DeviceInfoChannel : Channel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceInfoChannel"/> class.
        /// </summary>
        public DeviceInfoChannel(IDispatcher dispatcher, int channelIndex)
            : base(dispatcher, channelIndex)
        {
        }

        /// <summary>
        /// Queries a list of all running processes along with a number of attributes.
        /// </summary>
        public virtual Task<Collection<object>> GetRunningProcesses(CancellationToken cancellationToken)
        {
            // Each entry is a dictionary of process attributes; the caller builds the processes.
            return this.Invoke<Collection<object>>("runningProcesses", cancellationToken);
        }

        /// <summary>
        /// Queries the current time and scalation factor between microseconds and mach ticks.
        /// </summary>
        public virtual async Task<MachTime?> MachTimeInfo(CancellationToken cancellationToken)
        {
            // The reply length depends on the device, so each length from three to six fills more
            // fields, and any other length gives null.
            var response = await Invoke<Collection<object>>("machTimeInfo", cancellationToken)
                .ConfigureAwait(false);

            if (response == null)
            {
                return null;
            }

            if (response.Count == 3)
            {
                // Numerator and Denumerator convert mach ticks to nanoseconds; for example 125/3
                // turns 24 ticks into 1000 ns. The first value goes through Convert because it may
                // arrive as an int or a long.
                return new MachTime()
                {
                    Current = Convert.ToInt64(response[0]),
                    Numerator = (int)response[1],
                    Denumerator = (int)response[2],
                };
            }

            if (response.Count == 4)
            {
                return new MachTime()
                {
                    Current = Convert.ToInt64(response[0]),
                    Numerator = (int)response[1],
                    Denumerator = (int)response[2],
                    Unknown = Convert.ToInt64(response[3]),
                };
            }

            if (response.Count == 5)
            {
                return new MachTime()
                {
                    Current = Convert.ToInt64(response[0]),
                    Numerator = (int)response[1],
                    Denumerator = (int)response[2],
                    Unknown = Convert.ToInt64(response[3]),
                    UnixTimeSeconds = (double)response[4],
                };
            }

            if (response.Count == 6)
            {
                return new MachTime()
                {
                    Current = Convert.ToInt64(response[0]),
                    Numerator = (int)response[1],
                    Denumerator = (int)response[2],
                    Unknown = Convert.ToInt64(response[3]),
                    UnixTimeSeconds = (double)response[4],
                    TimeZone = (string)response[5],
                };
            }

            return null;
        }

        /// <summary>
        /// Queries the name of a symbolicator process used to acquire symbols from a process.
        /// </summary>
        /// <param name="pid">PID to query symbolicate information.</param>
        /// <param name="trackingSelector">DeviceInfo.SelectorN.TrackingSelector is used to return symbolication
        /// datas through DVTtraceProcessingHelper.processingIOBufferDataReceived:fromFdNumber: callback.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> that can be used to monitor for cancellation requests.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        public Task SymbolicatorSignature(int pid, string trackingSelector, CancellationToken cancellationToken)
        {
            // The pid and selector are archived in the channel's KeyedArchiveOrder, and the reply
            // is not returned.
            return Invoke(
                "symbolicatorSignatureForPid:trackingSelector:",
                [
                    NSKeyedArchiver.FromObject(pid, null, KeyedArchiveOrder),
                    NSKeyedArchiver.FromObject(trackingSelector, null, KeyedArchiveOrder),
                ],
                cancellationToken);
        }

        public Task<string> MachKernelName(CancellationToken cancellationToken)
        {
            return this.Invoke<string>("machKernelName", cancellationToken);
        }

        /// <summary>
        /// Returns information on the hardware of the device having iOS.
        /// </summary>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> that can be used to monitor for cancellation requests.</param>
        public async Task<HardwareInformation?> HardwareInformation(CancellationToken cancellationToken)
        {
            var hwInfo = await this.Invoke<Dictionary<string, object>>("hardwareInformation", cancellationToken)
                .ConfigureAwait(false);

            if (hwInfo == null)
            {
                return null;
            }

            // Full qualification keeps this from resolving to the method of the same name.
            return Mapper.MapToType<Dalrilor.Devices.iOS.Instruments.HardwareInformation>(hwInfo, true);
        }

        public async Task<Dictionary<string, NetworkInterface>?> NetworkInformation(CancellationToken cancellationToken)
        {
            var networks = await this.Invoke<Dictionary<string, object>>("networkInformation", cancellationToken)
                .ConfigureAwait(false);

            if (networks == null)
            {
                return null;
            }
            var dict = new Dictionary<string, NetworkInterface>();

            // The reply maps interface name to description, and every value must be a string.
            foreach (var network in networks)
            {
                dict.Add(network.Key, new NetworkInterface { Name = network.Key, Description = (string)network.Value });
            }

            return dict;
        }

        public Task<Dictionary<string, object>> IconDescriptionFileForAppPath(string appPath, CancellationToken cancellationToken)
        {
            return this.Invoke<Dictionary<string, object>>(
                "iconDescriptionFileForAppPath:",
                new object[] { appPath },
                cancellationToken);
        }

        public async Task<List<string>> SysmonProcessAttributes(CancellationToken cancellationToken)
        {
            // A null reply throws here, and any entry that is not a string fails the Cast when the
            // list is built.
            return (await Invoke<Collection<object>>("sysmonProcessAttributes", cancellationToken))
                .Cast<string>()
                .ToList();
        }

        public async Task<List<string>> SysmonSystemAttributes(CancellationToken cancellationToken)
        {
            return (await Invoke<Collection<object>>("sysmonSystemAttributes", cancellationToken))
                .Cast<string>()
                .ToList();
        }

        public async Task<List<string>> SysmonCoalitionAttributes(CancellationToken cancellationToken)
        {
            return (await Invoke<Collection<object>>("sysmonCoalitionAttributes", cancellationToken))
            .Cast<string>()
            .ToList();
        }

        /// <summary>
        /// Queries the iOS process name of a PID.
        /// </summary>
        /// <param name="pid">The PID to query the execution name for.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> that can be used to monitor for cancellation requests.</param>
        public virtual Task<string> ExecNameForPid(int pid, CancellationToken cancellationToken)
        {
            // The pid goes out archived in the channel's order, while NameForUid always uses the
            // default order.
            return this.Invoke<string>(
                "execnameForPid:",
                new object[] { NSKeyedArchiver.FromObject(pid, null, this.KeyedArchiveOrder) },
                cancellationToken);
        }

        /// <summary>
        /// Queries the user name of a unix user identifier.
        /// </summary>
        /// <param name="uid">A UID.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> that can be used to monitor for cancellation requests.</param>
        public Task<string> NameForUid(int uid, CancellationToken cancellationToken)
        {
            return this.Invoke<string>(
                "nameForUID:",
                new object[] { NSKeyedArchiver.FromObject(uid, null, NSKeyedArchiveOrder.Default) },
                cancellationToken);
        }
    }
}
