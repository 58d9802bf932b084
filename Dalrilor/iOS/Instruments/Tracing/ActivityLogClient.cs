using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalrilor.Devices.iOS;
using Dalrilor.Devices.iOS.Instruments;
using Dalrilor.Devices.iOS.Webkit;
using Dalrilor.Instruments;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dalrilor.iOS.Instruments.Archives;
using Dalrilor.iOS.Instruments.Channels;
using Dalrilor.iOS.Instruments.Channels.ApplicationListing;
using Dalrilor.iOS.Instruments.Channels.DeviceInfo;

namespace Dalrilor.iOS.Instruments.Tracing
{
    /// <summary>
    /// Client for the device instruments service that samples system-wide and per-process activity
    /// over the dtx protocol. Channel 0 is the control channel, 1 is device info and 10 is
    /// activity; a call to Connect must come before any capture.
    /// </summary>
    public class ActivityLogClient : ITracingClient, IDisposable
    {
        /// <summary>
        /// The name of the device instruments service.
        /// </summary>
        public const string ServiceName = "com.apple.instruments.remoteserver";

        private readonly Stream stream;
        private readonly AppleVersion iosVersion;
        private readonly AppleVersion xcodeVersion;
        private readonly bool ownsStream;
        /// <summary>
        /// Cache of executable names keyed by pid, filled lazily during capture so each pid is
        /// asked about only once for the life of this client.
        /// </summary>
        private readonly Dictionary<int, string> processNames = new Dictionary<int, string>();
        private readonly Microsoft.Extensions.Logging.ILogger logger = InstrumentsEventSource.Instance.Logger;

        /// <summary>
        /// This indicates the time on the device.
        /// </summary>
        private MachTime machTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivityLogClient"/> class.
        /// </summary>
        /// <param name="stream">
        /// The stream on which to connect to instruments.
        /// </param>
        /// <param name="iosVersion">
        /// The version of iOS which this tracing client is tracing.
        /// </param>
        /// <param name="ownsStream">
        /// A value indicating whether this <see cref="ActivityLogClient"/> object owns
        /// <paramref name="stream"/>. If <c>true</c>, <see cref="Dispose()"/> will close the stream.
        /// If <c>false</c>, the caller is responsible for closing <paramref name="stream"/>.
        /// </param>
        public ActivityLogClient(Stream stream, AppleVersion iosVersion, bool ownsStream = true)
            : this(stream, iosVersion, AppleVersion.Xcode12_0, ownsStream)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivityLogClient"/> class.
        /// </summary>
        /// <param name="stream">
        /// The stream on which to connect to instruments.
        /// </param>
        /// <param name="iosVersion">
        /// The version of iOS which this tracing client is tracing.
        /// </param>
        /// <param name="xcodeVersion">
        /// The version of Xcode with which this tracing client communicates.
        /// </param>
        /// <param name="ownsStream">
        /// A value indicating whether this <see cref="ActivityLogClient"/> object owns
        /// <paramref name="stream"/>. If <c>true</c>, <see cref="Dispose()"/> will close the stream.
        /// If <c>false</c>, the caller is responsible for closing <paramref name="stream"/>.
        /// </param>
        public ActivityLogClient(Stream stream, AppleVersion iosVersion, AppleVersion xcodeVersion, bool ownsStream = true)
        {
            this.stream = stream ?? throw new ArgumentNullException(nameof(stream));
            this.iosVersion = iosVersion ?? throw new ArgumentNullException(nameof(iosVersion));
            // Unlike the other two arguments, a null Xcode version raises ArgumentException rather
            // than ArgumentNullException.
            this.xcodeVersion = xcodeVersion ?? throw new ArgumentException(nameof(xcodeVersion));
            this.ownsStream = ownsStream;
        }

        /// <summary>
        /// Gets the <see cref="IDispatcher"/> used to communicate with the Instruments service.
        /// </summary>
        public virtual IDispatcher Dispatcher
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets the dtx control channel (channel 0) created in the Instruments protocol.
        /// </summary>
        internal virtual ControlChannel ControlChannel
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the device info channel created in the Instruments protocol.
        /// </summary>
        internal virtual DeviceInfoChannel DeviceInfoChannel
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the activity channel created in the Instruments protocol.
        /// </summary>
        internal virtual ActivityChannel ActivityChannel
        {
            get;
            set;
        }

        /// <summary>
        /// Connects to the instrumentation service and opens the device info and activity channels.
        /// </summary>
        /// <param name="enableCompression">
        /// A value indicating whether compression should be enabled.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel the asynchronous operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public async Task Connect(bool enableCompression, CancellationToken cancellationToken)
        {
            // The dispatcher is built before any channel because every channel sends and receives
            // through it.
            this.Dispatcher = new Dispatcher(this.stream, this.iosVersion, this.xcodeVersion)
            {
                // Older connections of the dtx protocol relied on a heartbeat mechanism,
                // where the server would post a message on the control channel (channel 0)
                // every second.
                // For older iOS versions (9, 10), this is still required.
                TrackUnprocessedMessages = true,
            };

            this.ControlChannel = new ControlChannel(this.Dispatcher);
            // The server announces its capabilities first, so that message is read before our own
            // capabilities are sent in reply.
            await this.ControlChannel.ReadNotifyOfPublishedCapabilitiesMessage(cancellationToken).ConfigureAwait(false);
            await this.ControlChannel.NotifyOfPublishedCapabilities(enableCompression, cancellationToken).ConfigureAwait(false);

            // For unknown reasons we may receive a message on channel 0 here
            // so we need to read this.
            await this.Dispatcher.SendNoData5(0, true, cancellationToken).ConfigureAwait(false);

            // The device info channel has to exist before OnConnected runs and before a capture
            // starts, because capture reads mach time and process names through it.
            await this.ControlChannel.RequestChannel(1, "com.apple.instruments.server.services.deviceinfo", cancellationToken).ConfigureAwait(false);
            this.DeviceInfoChannel = new DeviceInfoChannel(this.Dispatcher, 1);

            // Subclasses may override this hook to open other channels on the same dispatcher once
            // the device info channel is ready.
            await OnConnected(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Connects to the instrumentation service and opens the device info and activity channels.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> to cancel asynchronous operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public Task Connect(CancellationToken cancellationToken)
        {
            // Compression is enabled by default.
            return this.Connect(true, cancellationToken);
        }

        /// <summary>
        /// Invoked when the client is connected to instruments.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> to cancel asynchronous operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public virtual async Task OnConnected(CancellationToken cancellationToken)
        {
            // Channel 10 is only the index asked for here; the ActivityChannel object has to be
            // built with the same index, or its traffic will not be routed to it.
            await this.ControlChannel.RequestChannel(10, "com.apple.instruments.server.services.activity", cancellationToken).ConfigureAwait(false);
            this.ActivityChannel = new ActivityChannel(Dispatcher, 10);
        }

        /// <summary>
        /// Captures system and per-process activity measurements.
        /// </summary>
        /// <param name="interactive">
        /// A value indicating whether the trace is captured interactively.
        /// </param>
        /// <param name="callback">A <see cref="Func{T1, T2, TResult}"/> which receives the measurements.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> which can be used to cancel the asynchronous operation.</param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public async Task<Trace> CaptureTrace(bool interactive, Func<Trace, Measurement, bool> callback, CancellationToken cancellationToken)
        {
            if (callback == null)
            {
                throw new ArgumentNullException(nameof(callback));
            }

            SystemMeasurementWithAttributes systemMeasurement = new SystemMeasurementWithAttributes();
            ProcessMeasurement processMeasurement = new ProcessMeasurement();
            Trace trace = new Trace();
            // These indices must match the order of the values in systemMeasurement.System further
            // down: bytes in is 0, bytes out 1, packets in 2 and packets out 3.
            trace.SystemAttributeIndices.Add(SystemAttribute.NetBytesIn, 0);
            trace.SystemAttributeIndices.Add(SystemAttribute.NetBytesOut, 1);
            trace.SystemAttributeIndices.Add(SystemAttribute.NetPacketsIn, 2);
            trace.SystemAttributeIndices.Add(SystemAttribute.NetPacketsOut, 3);

            // The index of each key is the position of its value in the per-process collection
            // built below. If this table is reordered, the values list must be reordered the same
            // way.
            trace.ProcessAttributeIndices = new Dictionary<ProcessAttribute, int>()
            {
                { ProcessAttribute.CpuUsage, 0 },
                { ProcessAttribute.SysCallsUnix, 1 },
                { ProcessAttribute.Private, 2 },
                { ProcessAttribute.VPrivate, 3 },
                { ProcessAttribute.Faults, 4 },
                { ProcessAttribute.TotalMicroSeconds, 5 },
                { ProcessAttribute.SysCallsMach, 6 },
                { ProcessAttribute.MachPortCount, 7 },
                { ProcessAttribute.MsgRecv, 8 },
                { ProcessAttribute.CtxSwitch, 9 },
                { ProcessAttribute.Pgid, 10 },
                { ProcessAttribute.Uid, 11 },
                { ProcessAttribute.ThreadsSystem, 12 },
                { ProcessAttribute.TotalSeconds, 13 },
                { ProcessAttribute.MemResidentSize, 14 },
                { ProcessAttribute.VmPageIns, 15 },
                { ProcessAttribute.Arch, 16 },
                { ProcessAttribute.Pid, 17 },
                { ProcessAttribute.MemVirtualSize, 18 },
                { ProcessAttribute.Comm, 19 },
                { ProcessAttribute.Ppid, 20 },
                { ProcessAttribute.MsgSent, 21 },
                { ProcessAttribute.Shared, 22 }
            };

            // The same two measurement objects are reused for every sample, so a callback that
            // keeps a reference will see them overwritten by the next sample.
            await this.CaptureTrace(delegate (ActivityMeasurement activityMeasurement)
            {
                // Only the first sample sets the start time, so it is the device time read when
                // capture began.
                if (trace.StartTime == null)
                {
                    trace.StartTime = machTime;
                }
                // A system measurement is emitted only when per-core load is present. Network and
                // total CPU figures in a sample without it are dropped.
                if (activityMeasurement.IndividualCPULoad != null)
                {
                    // Per-core loads arrive as strings. double.Parse uses the invariant culture and
                    // throws on null or badly formed text, which ends the capture.
                    systemMeasurement.PerCPUUsage = new System.Collections.ObjectModel.Collection<CPUUsage>(activityMeasurement.IndividualCPULoad
                        .Select(c => new CPUUsage()
                        { 
                            CPU_NiceLoad = double.Parse(c.NiceLoad, System.Globalization.CultureInfo.InvariantCulture),
                            CPU_SystemLoad = double.Parse(c.SystemLoad, System.Globalization.CultureInfo.InvariantCulture),
                            CPU_TotalLoad = double.Parse(c.TotalLoad, System.Globalization.CultureInfo.InvariantCulture),
                            CPU_UserLoad = double.Parse(c.UserLoad, System.Globalization.CultureInfo.InvariantCulture)
                        }
                    ).ToList());
                    // Enabled and total CPU count are both the number of cores reported. Start and
                    // end time are both the same sample timestamp.
                    systemMeasurement.EnabledCPUs = activityMeasurement.IndividualCPULoad.Count;
                    systemMeasurement.EndMachAbsTime = activityMeasurement.XRActivityClientMachAbsoluteTime;
                    systemMeasurement.CPUCount = activityMeasurement.IndividualCPULoad.Count;
                    systemMeasurement.ProcessesAttributes = new System.Collections.ObjectModel.Collection<string>(trace.ProcessAttributeIndices.Keys.Select(a =>
                        a.ToString()).ToList());
                    systemMeasurement.StartMachAbsTime = activityMeasurement.XRActivityClientMachAbsoluteTime;
                    systemMeasurement.System = new System.Collections.ObjectModel.Collection<object>() { 
                        activityMeasurement.NetBytesIn,
                        activityMeasurement.NetBytesOut,
                        activityMeasurement.NetPacketsIn,
                        activityMeasurement.NetPacketsOut
                };
                    systemMeasurement.SystemAttributes = new System.Collections.ObjectModel.Collection<string>() { 
                    "NetBytesIn",
                    "NetBytesOut",
                    "NetPacketsIn",
                    "NetPacketsOut"
                };
                    systemMeasurement.SystemCPUUsage = new CPUUsage() { 
                        CPU_NiceLoad = activityMeasurement.CPUNiceLoad,
                        CPU_SystemLoad = activityMeasurement.CPUSystemLoad,
                        CPU_TotalLoad = activityMeasurement.CPUTotalLoad,
                        CPU_UserLoad = activityMeasurement.CPUUserLoad
                };
                    systemMeasurement.Type = MeasurementType.SystemWithAttributes;

                    callback.Invoke(trace, systemMeasurement);
                }
                // A fresh dictionary is built per sample, so processes from earlier samples do not
                // carry over.
                if (activityMeasurement.Processes != null)
                {
                processMeasurement.Processes = new Dictionary<string, System.Collections.ObjectModel.Collection<object>>();
                    foreach (ProcessActivity p in activityMeasurement.Processes)
                    {
                        System.Collections.ObjectModel.Collection<object> values = new System.Collections.ObjectModel.Collection<object>()
                        {
                           p.CPUUsage,
                           p.UnixSyscalls,
                           p.Private,
                           p.VPrivate,
                           p.Faults,
                           p.TotalMicroSeconds,
                           p.MachSyscalls,
                           p.Ports,
                           p.MessagesReceived,
                           p.ContextSwitches,
                           p.PGID,
                           p.UID,
                           p.Threads,
                           p.TotalSeconds,
                           p.ResidentSize,
                           p.PageIns,
                           p.Architecture,
                           p.PID,
                           p.VirtualSize,
                           p.Command,
                           p.PPID,
                           p.MessagesSent,
                           p.Shared
                        };
                        // Processes are keyed by command name, so a second process with the same
                        // name is logged and its values dropped. Only the first one seen is kept.
                        if (!processMeasurement.Processes.TryAdd(p.Command, values))
                        {
                            logger.LogError("Trying to add process with commandname " + p.Command + " failed.");
                        }
                    }
                    // Invoked even when the list is empty, giving the callback an empty process
                    // map.
                    callback.Invoke(trace, processMeasurement);
                }
            }, cancellationToken).ConfigureAwait(false);

            return trace;
        }

        /// <summary>
        /// Runs until cancellation or until the device closes the stream, and hands each decoded
        /// sample to the action. Any exception is logged and rethrown.
        /// </summary>
        public async Task CaptureTrace(Action<ActivityMeasurement> processMeasurement, CancellationToken cancellationToken)
        {
            try
            {
                if (processMeasurement == null)
                {
                    throw new ArgumentNullException(nameof(processMeasurement));
                }
                // Mach time is read before sampling starts, so it is earlier than any sample. Pid
                // 0 asks the device to sample every process.
                this.machTime = await this.DeviceInfoChannel.MachTimeInfo(cancellationToken).ConfigureAwait(false);
                await this.ActivityChannel.StartSamplingWithPid(0, cancellationToken).ConfigureAwait(false);

                // These device info calls are made after sampling has started, before the first
                // read. Their results are discarded.
                await DeviceInfoChannel.SymbolicatorSignature(0, "dyldNotificationReceived:", cancellationToken).ConfigureAwait(false);
                await DeviceInfoChannel.MachKernelName(cancellationToken).ConfigureAwait(false);
                await DeviceInfoChannel.ExecNameForPid(-1, cancellationToken).ConfigureAwait(false);
                await DeviceInfoChannel.ExecNameForPid(0, cancellationToken).ConfigureAwait(false);

                // Cancellation is checked only between reads. A read that is already waiting stops
                // only if it honours the token itself.
                while (!cancellationToken.IsCancellationRequested)
                {
                    var intermediateResult = await this.ActivityChannel.ReadIntermediateResults(cancellationToken).ConfigureAwait(false);
                    try
                    {
                        // Serializing for the log is done before the null check, so a disconnect
                        // is also logged once as a null result. A serialization failure only
                        // changes the log text.
                        var result = JsonConvert.SerializeObject(intermediateResult);
                        this.logger.LogInformation("The activity log client received a new result: " + result + ".");
                    }
                    catch
                    {
                        this.logger.LogInformation("The activity log client received a new result but failed to dump.");
                    }

                    // A null result means the device disconnected. Capture then returns normally
                    // instead of throwing.
                    if (intermediateResult == null)
                    {
                        this.logger.LogInformation("The device has disconnected or closed the event source stream. Disconnecting.");
                        return;
                    }

                    var measurement = Mapper.MapToType<ActivityMeasurement>(intermediateResult, false);
                    this.logger.LogInformation($"This measurement contains {measurement.Processes?.Count} processes.");
                    this.logger.LogInformation($"Following processes are listed in the measurement: {measurement.Processes?.Select(p => p.Command)}.");

                    foreach (var process in measurement.Processes ?? Enumerable.Empty<ProcessActivity>())
                    {
                        // Each pid is looked up on the device only once per client. A pid reused
                        // by a new process keeps the old cached name.
                        if (!this.processNames.ContainsKey(process.PID))
                        {
                            string processInfo = await GetProcessInfo(process.PID, cancellationToken).ConfigureAwait(false);
                            this.processNames.Add(process.PID, processInfo);
                        }
                    }

                    // The action runs after the name lookups, so every pid in this sample is
                    // already in the cache.
                    processMeasurement(measurement);
                }
            }
            catch (Exception ex)
            {
                InstrumentsEventSource.Instance.Logger.LogError(ex, "Failed to capture trace.");
                throw;
            }
        }

        /// <summary>
        /// Releases the resources consumed by the <see cref="ActivityLogClient" /> object.
        /// </summary>
        public void Dispose()
        {
            // When ownsStream is false the stream is left open, and the caller must close it.
            if (this.ownsStream)
            {
                this.stream.Dispose();
            }
        }

        /// <summary>
        /// Gets the name of the process for a given pid.
        /// </summary>
        /// <returns>
        /// The name of the process associated with <paramref name="pid"/>.
        /// </returns>
        private async Task<string> GetProcessInfo(int pid, CancellationToken cancellationToken)
        {
            // The symbolicator and kernel name calls are repeated before every pid lookup, so each
            // new pid costs four round trips to the device.
            await this.DeviceInfoChannel.SymbolicatorSignature(0, "dyldNotificationReceived:", cancellationToken).ConfigureAwait(false);
            await this.DeviceInfoChannel.MachKernelName(cancellationToken).ConfigureAwait(false);
            await this.DeviceInfoChannel.SymbolicatorSignature(pid, "dyldNotificationReceived:", cancellationToken).ConfigureAwait(false);
            return await this.DeviceInfoChannel.ExecNameForPid(pid, cancellationToken).ConfigureAwait(false);
        }
    }
}
