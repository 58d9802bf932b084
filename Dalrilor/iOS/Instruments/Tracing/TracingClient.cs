/*
 * Drives an instruments remote-server session over one stream to record system and process
 * performance samples. Connect builds a Dispatcher, does the capability handshake on the control
 * channel and opens service channels 1 to 8 in a fixed order. OnConnected then opens sysmontap as
 * channel 9. CaptureTrace needs that channel: it configures and starts sampling, passes each
 * measurement to a caller callback, and then stops the tap and resolves process and user names.
 * The currentTrace field is the state that CaptureTrace and its helpers share, and a second
 * capture is refused while one is in progress.
 */
using Microsoft.Extensions.Logging;
using Dalrilor.Devices.iOS;
using Dalrilor.Devices.iOS.Instruments;
using Dalrilor.Devices.iOS.Webkit;
using Dalrilor.Instruments;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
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
    public class TracingClient : ITracingClient, IDisposable
    {
        /// <summary>
        /// The connection every channel shares through the Dispatcher. Dispose closes it only when
        /// ownsStream is true.
        /// </summary>
        private readonly Stream stream;
        private readonly AppleVersion iosVersion;
        private readonly AppleVersion xcodeVersion;

        private readonly bool ownsStream;

        private ControlChannel controlChannel;
        private MobileNotificationsChannel mobileNotificationsChannel;
        private ApplicationListingChannel applicationListingChannel;
        private DeviceInfoChannel deviceInfoChannel;
        private SysmonTapChannel sysmonTapChannel;
        /// <summary>
        /// Filled by Connect and reused by GetIconDescriptionFileForApps, whether icons are fetched
        /// before start or when a capture stops.
        /// </summary>
        private List<App> installedApplications;

        /// <summary>
        /// Non-null only while CaptureTrace runs. ProcessResult, ProcessMeasurement,
        /// ResolveProcessName and ProcessUserIds all write into it, so they may only run inside a
        /// capture.
        /// </summary>
        private Trace currentTrace;

        public const string ServiceName = @"com.apple.instruments.remoteserver";

        public const string SecureServiceName = @"com.apple.instruments.remoteserver.DVTSecureSocketProxy";

        /// <summary>
        /// Sets the Xcode version to AppleVersion.Xcode12_0 and forwards to the full constructor.
        /// </summary>
        public TracingClient(Stream stream, AppleVersion iosVersion, bool ownsStream = true)
            : this(stream, iosVersion, AppleVersion.Xcode12_0, ownsStream)
        {
        }

        public TracingClient(Stream stream, AppleVersion iosVersion, AppleVersion xcodeVersion, bool ownsStream = true)
        {
            this.stream = stream ?? throw new ArgumentNullException(nameof(stream));
            this.iosVersion = iosVersion ?? throw new ArgumentNullException(nameof(iosVersion));
            this.xcodeVersion = xcodeVersion ?? throw new ArgumentNullException(nameof(xcodeVersion));
            this.ownsStream = ownsStream;
        }

        internal ControlChannel ControlChannel => this.controlChannel;

        internal virtual DeviceInfoChannel DeviceInfoChannel => this.deviceInfoChannel;

        internal AppIconRetrieval AppIconRetrievalMode { get; set; }

        protected internal IDispatcher Dispatcher { get; set; }

        public Task Connect(CancellationToken cancellationToken)
        {
            return this.Connect(true, cancellationToken);
        }

        /// <summary>
        /// Each step is awaited in turn, and a channel object is created only after its
        /// RequestChannel call with the same number completes. If any step throws, the later
        /// channels stay unset, sysmonTapChannel stays null, and CaptureTrace will not run.
        /// </summary>
        public async Task Connect(bool enableCompression, CancellationToken cancellationToken)
        {
            this.Dispatcher = new Dispatcher(this.stream, this.iosVersion, this.xcodeVersion)
            {
                TrackUnprocessedMessages = true
            };

            // The control channel must come first, because every RequestChannel call goes through
            // it.
            this.controlChannel = new ControlChannel(this.Dispatcher); // sets up required channel 0x00
            // The device's capabilities message is read before this side sends its own, with
            // compression set by enableCompression.
            await this.controlChannel.ReadNotifyOfPublishedCapabilitiesMessage(cancellationToken).ConfigureAwait(false);
            await this.controlChannel.NotifyOfPublishedCapabilities(enableCompression, cancellationToken).ConfigureAwait(false);
            await this.Dispatcher.SendNoData5(0, true, cancellationToken).ConfigureAwait(false);

            // Each number given here must match the number given to that channel's object.
            // Deviceinfo is 1, and DeviceInfoChannel below uses 1 as well.
            await this.controlChannel.RequestChannel(
                1,
                @"com.apple.instruments.server.services.deviceinfo",
                cancellationToken).ConfigureAwait(false);

            this.deviceInfoChannel = new DeviceInfoChannel(this.Dispatcher, 1);

            await this.controlChannel.SetMaxConnectionEnqueue(cancellationToken).ConfigureAwait(false);

            // Channels 2, 3, 4, 7 and 8 are requested, but this class keeps no object for them.
            await this.controlChannel.RequestChannel(
                2,
                @"com.apple.instruments.server.services.device.xpccontrol",
                cancellationToken).ConfigureAwait(false);

            await this.controlChannel.RequestChannel(
                3,
                @"com.apple.instruments.server.services.processcontrol",
                cancellationToken).ConfigureAwait(false);

            await this.controlChannel.RequestChannel(
                4,
                @"com.apple.instruments.server.services.processcontrol.posixspawn",
                cancellationToken).ConfigureAwait(false);

            await this.controlChannel.RequestChannel(
                5,
                @"com.apple.instruments.server.services.mobilenotifications",
                cancellationToken).ConfigureAwait(false);

            this.mobileNotificationsChannel = new MobileNotificationsChannel(this.Dispatcher, 5);

            await this.mobileNotificationsChannel.SetApplicationStateNotificationsEnabled(cancellationToken).ConfigureAwait(false);
            await this.mobileNotificationsChannel.SetMemoryNotificationsEnabled(cancellationToken).ConfigureAwait(false);

            await this.controlChannel.RequestChannel(
                6,
                @"com.apple.instruments.server.services.device.applictionListing",
                cancellationToken).ConfigureAwait(false);

            this.applicationListingChannel = new ApplicationListingChannel(this.Dispatcher, 6);

            // The list is stored in installedApplications for later icon requests.
            var apps = await this.applicationListingChannel.InstalledApplications(cancellationToken).ConfigureAwait(false);
            this.installedApplications = apps;

            await this.controlChannel.RequestChannel(
                7,
                @"com.apple.instruments.server.services.wireless",
                cancellationToken).ConfigureAwait(false);

            await this.controlChannel.RequestChannel(
                8,
                @"com.apple.dt.Xcode.WatchProcessControl",
                cancellationToken).ConfigureAwait(false);

            // Hardware and network information are requested once all eight channels are open.
            // Their results are not stored here.
            await this.deviceInfoChannel.HardwareInformation(cancellationToken).ConfigureAwait(false);
            await this.deviceInfoChannel.NetworkInformation(cancellationToken).ConfigureAwait(false);

            // With BeforeStart, icon files are fetched during Connect. WhenStopped puts this off
            // to the end of CaptureTrace, and any other value skips it.
            if (this.AppIconRetrievalMode == AppIconRetrieval.BeforeStart)
            {
                await this.GetIconDescriptionFileForApps(this.installedApplications, cancellationToken).ConfigureAwait(false);
            }

            // OnConnected is virtual. An override that does not call the base leaves
            // sysmonTapChannel null, and CaptureTrace then throws InvalidOperationException.
            await this.OnConnected(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Method called when the connection to the device has been made.
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public virtual async Task OnConnected(CancellationToken cancellationToken)
        {
            await this.deviceInfoChannel.SysmonProcessAttributes(cancellationToken).ConfigureAwait(false);
            await this.deviceInfoChannel.SysmonSystemAttributes(cancellationToken).ConfigureAwait(false);
            await this.deviceInfoChannel.SysmonCoalitionAttributes(cancellationToken).ConfigureAwait(false);

            await this.controlChannel.RequestChannel(
                9,
                @"com.apple.instruments.server.services.sysmontap",
                cancellationToken).ConfigureAwait(false);

            this.sysmonTapChannel = new SysmonTapChannel(this.Dispatcher, 9);
        }
        
        /// <summary>
        /// Replaces each placeholder in UserIds with the device's name for that uid, querying in
        /// ascending order. ToArray takes the keys first so the loop can write back into the same
        /// dictionary. For keys {501, 0}, uid 0 is queried first, then 501.
        /// </summary>
        private async Task ProcessUserIds(CancellationToken cancellationToken)
        {
            foreach (int uid in this.currentTrace.UserIds.Keys.OrderBy(k => k).ToArray())
            {
                var name = await this.deviceInfoChannel.NameForUid(uid, cancellationToken).ConfigureAwait(false);
                this.currentTrace.UserIds[uid] = name;
            }
        }

        /// <summary>
        /// Captures a trace, passing each measurement to <paramref name="callback"/> until it returns <see langword="false"/>
        /// or cancellation is requested.
        /// </summary>
        /// <param name="interactive">Whether process names are resolved while the trace is being captured.</param>
        /// <param name="callback">Called for each measurement; returns whether capturing should continue.</param>
        /// <param name="cancellationToken">A cancellation token that allows the capture to be stopped.</param>
        /// <returns>The captured trace.</returns>
        public async Task<Trace> CaptureTrace(bool interactive, Func<Trace, Measurement, bool> callback, CancellationToken cancellationToken)
        {
            // These checks run before currentTrace is set, so a failed precondition does not leave
            // a trace marked as in progress.
            if (callback == null) { throw new ArgumentNullException(nameof(callback)); }
            if (sysmonTapChannel == null)
            {
                throw new InvalidOperationException("Call Connect() first");
            }

            if (currentTrace != null)
            {
                throw new InvalidOperationException("A trace is already in process.");
            }

            // Holds the trace for this capture. It is cleared before returning, or when an exception
            // ends the capture, so a later capture can start.
            currentTrace = new Trace();

            // The finally block clears currentTrace even when the callback, a device call or
            // cancellation throws, so the client can capture again afterwards.
            try
            {

            // The interactive flag decides three things below: the tap config, whether tap
            // messages and measurements are stored in the trace, and when process names are
            // resolved.
            if (interactive)
            {
                await this.sysmonTapChannel.SetConfig(SysmonTapConfig.Interactive, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                await this.sysmonTapChannel.SetConfig(SysmonTapConfig.Default, cancellationToken).ConfigureAwait(false);
            }

            // Wait for startup messages before polling data in non-interactive mode
            var tapMessages = await this.sysmonTapChannel.Start(cancellationToken).ConfigureAwait(false);

            // Startup tap messages are kept only in non-interactive mode. In interactive mode they
            // are dropped.
            if (!interactive)
            {
                foreach (var message in tapMessages)
                {
                    this.currentTrace.TapMessages.Add(Mapper.MapToType<SysmonTapMessage>(message, false));
                }
            }

            // StartTime is the reference Trace.DumpCpuTrace uses to turn mach timestamps into
            // seconds.
            this.currentTrace.StartTime = await this.deviceInfoChannel.MachTimeInfo(cancellationToken).ConfigureAwait(false);
            // Pid 0 is named up front, falling back to kernel when the device returns null.
            // Because of this, ResolveProcessName never queries pid 0 again in this trace.
            var kernel = await this.deviceInfoChannel.ExecNameForPid(0, cancellationToken).ConfigureAwait(false);

            if (kernel == null)
            {
                kernel = "kernel";
            }

            this.currentTrace.ProcessNames.Add(0, kernel);

            bool shouldContinue = true;
            while (!cancellationToken.IsCancellationRequested && shouldContinue)
            {
                // Reads use CancellationToken.None, so a cancellation request ends the loop only
                // after the current read returns a result.
                var result = await this.sysmonTapChannel.ReadIntermediateResults(CancellationToken.None).ConfigureAwait(false);

                // A null result ends the loop without an exception. The capture still stops the
                // tap and returns what it collected.
                if (result == null)
                {
                    //There is no more data, device disconnected or closed the event source stream.
                    InstrumentsEventSource.Instance.Logger.LogInformation("The device has disconnected or closed the event source stream. Disconnecting.");
                    break;
                }

                // Because of &=, one false return ends the loop, but every measurement in the
                // current batch is still passed to the callback. If it returns false on the second
                // of five, the other three are still delivered.
                foreach (var item in await this.ProcessResult(result, interactive, cancellationToken).ConfigureAwait(false))
                {
                    shouldContinue &= callback(this.currentTrace, item);
                }
            }

            // In interactive mode, uids are named before Stop. In non-interactive mode they are
            // named after all stored measurements are resolved below.
            if (interactive)
            {
                await this.ProcessUserIds(cancellationToken).ConfigureAwait(false);
            }

            // Results drained by Stop go into the trace but are never passed to the callback.
            var remaining = await this.sysmonTapChannel.Stop(cancellationToken).ConfigureAwait(false);

            foreach (var result in remaining)
            {
                await this.ProcessResult(result, interactive, cancellationToken).ConfigureAwait(false);
            }

            // Each stored ProcessMeasurement is resolved in order. Because ResolveProcessName
            // caches names, each pid is queried from the device only once.
            if (!interactive)
            {
                // In non-interactive mode, process and user names are resolved once all measurements
                // have been processed.
                foreach (ProcessMeasurement processMeasurement in this.currentTrace.ProcessMeasurements)
                {
                    await this.ResolveProcessName(interactive, processMeasurement, cancellationToken).ConfigureAwait(false);
                }

                await this.ProcessUserIds(cancellationToken).ConfigureAwait(false);
            }

            if (this.AppIconRetrievalMode == AppIconRetrieval.WhenStopped)
            {
                await this.GetIconDescriptionFileForApps(this.installedApplications, cancellationToken).ConfigureAwait(false);
            }

            // The finally block clears the field, but the returned object stays valid for the
            // caller.
            return this.currentTrace;
            }
            finally
            {
                this.currentTrace = null;
            }
        }

        /// <summary>
        /// A Collection&lt;object&gt; is a batch of measurement dictionaries, read in order by
        /// TraceReader; each one is processed into the trace and also returned. Any other result is
        /// treated as a tap message, stored only in non-interactive mode, and gives an empty
        /// collection.
        /// </summary>
        private async Task<Collection<Measurement>> ProcessResult(object result, bool interactive, CancellationToken cancellationToken)
        {
            if (result is Collection<object>)
            {
                var reader = new TraceReader((Collection<object>)result);

                Measurement measurement;
                var measurements = new Collection<Measurement>();

                while ((measurement = reader.Read()) != null)
                {
                    await this.ProcessMeasurement(measurement, interactive, cancellationToken).ConfigureAwait(false);
                    measurements.Add(measurement);
                }

                return measurements;
            }
            else
            {
                if (!interactive)
                {
                    var message = Mapper.MapToType<SysmonTapMessage>(result, false);
                    this.currentTrace.TapMessages.Add(message);
                }

                return new Collection<Measurement>();
            }
        }

        /// <summary>
        /// Routes one measurement into the current trace by mode. Measurements with attributes
        /// build the column-index maps. Interactive mode resolves process names at once without
        /// storing them, and non-interactive mode stores process and system measurements for later.
        /// </summary>
        private async Task ProcessMeasurement(Measurement measurement, bool interactive, CancellationToken cancellationToken)
        {
            if (measurement is SystemMeasurementWithAttributes systemMeasurementWithAttributes)
            {
                // Maps each attribute name to its column position: if the third process attribute
                // is the name AttributeNames.Process gives for Uid, then Uid maps to 2. Single
                // throws if a name has no match or more than one, and Add throws if a second such
                // measurement arrives in the same trace.
                for (int i = 0; i < systemMeasurementWithAttributes.ProcessesAttributes.Count; ++i)
                {
                    var attributeName = systemMeasurementWithAttributes.ProcessesAttributes[i];
                    var key = AttributeNames.Process.Single(
                            (KeyValuePair<ProcessAttribute, string> pair) => pair.Value == attributeName).Key;
                    this.currentTrace.ProcessAttributeIndices.Add(key, i);
                }

                for (int i = 0; i < systemMeasurementWithAttributes.SystemAttributes.Count; ++i)
                {
                    var attributeName = systemMeasurementWithAttributes.SystemAttributes[i];
                    var key = AttributeNames.System.Single(
                            (KeyValuePair<SystemAttribute, string> pair) => pair.Value == attributeName).Key;
                    this.currentTrace.SystemAttributeIndices.Add(key, i);
                }
            }

            if (interactive && measurement is ProcessMeasurement processMeasurement)
            {
                await this.ResolveProcessName(interactive, processMeasurement, cancellationToken).ConfigureAwait(false);
            }

            if (!interactive && measurement is ProcessMeasurement storedProcessMeasurement)
            {
                this.currentTrace.ProcessMeasurements.Add(storedProcessMeasurement);
            }

            if (!interactive && measurement is SystemMeasurement systemMeasurement)
            {
                this.currentTrace.SystemMeasurements.Add(systemMeasurement);
            }
        }

        /// <summary>
        /// Process keys are numeric strings, parsed and sorted so pids are handled in ascending
        /// order. int.Parse throws on any non-numeric key.
        /// </summary>
        private async Task ResolveProcessName(bool interactive, ProcessMeasurement processMeasurement, CancellationToken cancellationToken)
        {
            var pids = processMeasurement.Processes.Keys.Select(k => int.Parse(k)).OrderBy(k => k).ToArray();

            foreach (int pid in pids)
            {
                var process = processMeasurement.Processes[pid.ToString()];

                // Cache process names so we don't have to access the device for each process we see only once
                if (!this.currentTrace.ProcessNames.ContainsKey(pid))
                {
                    var name = await this.deviceInfoChannel.ExecNameForPid(pid, cancellationToken).ConfigureAwait(false);
                    this.currentTrace.ProcessNames.Add(pid, name);
                }

                // Reading the uid needs ProcessAttributeIndices to hold Uid, which only a
                // SystemMeasurementWithAttributes processed earlier in this trace provides.
                // Without it, the lookup throws KeyNotFoundException.
                int uid = (int)process[this.currentTrace.ProcessAttributeIndices[ProcessAttribute.Uid]];

                // Once we've got a process name, also resolve the corresponding user ID number at the
                // end of the trace recording
                if (!this.currentTrace.UserIds.ContainsKey(uid))
                {
                    // The null value is a placeholder that ProcessUserIds later replaces with the
                    // user name.
                    this.currentTrace.UserIds.Add(uid, null);
                }
            }
        }

        /// <summary>
        /// Requests the icon description file for each app whose Type is System or User, one at a
        /// time in list order.
        /// </summary>
        private async Task GetIconDescriptionFileForApps(List<App> installedApplications, CancellationToken cancellationToken)
        {
            foreach (var app in installedApplications.Where(a => a.Type == @"System" || a.Type == @"User").ToArray())
            {
                await this.deviceInfoChannel.IconDescriptionFileForAppPath(app.BundlePath, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Disposes the stream only when ownsStream is true. The channels and the Dispatcher are
        /// not disposed here.
        /// </summary>
        public void Dispose()
        {
            if (this.ownsStream)
            {
                this.stream.Dispose();
            }
        }
    }
}
