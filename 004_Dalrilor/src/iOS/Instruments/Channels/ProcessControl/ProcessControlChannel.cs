using Claunia.PropertyList;
using Melanzana.MachO;
using Microsoft.Extensions.Logging;
using Microsoft;
using Dalrilor.iOS.Instruments.Archives;
using Dalrilor.iOS.Instruments.RemoteServer;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.iOS.Instruments.Channels.ProcessControl
{
    public class ProcessControlChannel : RemoteServerChannel
    {
        /// <summary>
        /// The logger used by this instance.
        /// </summary>
        private readonly ILogger<ProcessControlChannel> logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessControlChannel"/> class.
        /// </summary>
        /// <param name="dispatcher">The dispatcher that owns this channel.</param>
        /// <param name="channelId">The identifier of this channel.</param>
        public ProcessControlChannel(RemoteServerDispatcher dispatcher, uint channelId, ILogger<ProcessControlChannel> logger)
            : base(dispatcher, channelId, logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Lets test doubles derive from the channel without a dispatcher; the virtual members are
        /// the ones meant to be overridden.
        /// </summary>
        protected ProcessControlChannel() { }

        /// <summary>
        /// Occurs when the process running in the iOS device writes output to stdout.
        /// </summary>
        public event EventHandler<OutputReceivedEventArgs>? OutputReceived;

        /// <summary>
        /// Occurs when the process running in the iOS device is terminated.
        /// </summary>
        public event EventHandler<ProcessDiedEventArgs>? ProcessDied;

        /// <summary>
        /// Launches a new application on a device in a suspended state.
        /// </summary>
        public virtual async Task<int> LaunchSuspendedProcess(string devicePath, string bundleIdentifier, Dictionary<string, object>? environment, Collection<object>? arguments, Dictionary<string, object>? options, CancellationToken cancellationToken)
        {
            // The arguments go out unarchived, as given, and the reply is cast straight to int, so
            // a null or non-integer reply throws here.
            return (int)await Invoke("launchSuspendedProcessWithDevicePath:bundleIdentifier:environment:arguments:options:", new object?[] { devicePath, bundleIdentifier, environment, arguments, options }, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Ensure that the process is active, even though the device is locked or dimmed.
        /// </summary>
        /// <param name="pid">The PID of the process that needs to be activated.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> that can be used to monitor for cancellation requests.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        public async virtual Task<object?> StartObservingPid(int pid, CancellationToken cancellationToken)
        {
            // The pid is keyed-archived as an NSNumber in the dispatcher's archive order, while
            // ResumePid and StopObservingPid always use the default order.
            return await Invoke("startObservingPid:", new object?[] { NSKeyedArchiver.FromObject(new NSNumber(pid), null, this.Dispatcher.KeyedArchiveOrder) }, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Resumes a process that LaunchSuspendedProcess left suspended; the reply is awaited but
        /// ignored.
        /// </summary>
        public async Task ResumePid(int pid, CancellationToken cancellationToken)
        {
            await Invoke("resumePid:", new object?[] { NSKeyedArchiver.FromObject(new NSNumber(pid), null, NSKeyedArchiveOrder.Default) }, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Disable keeping the process observed by the instruments server active.
        /// </summary>
        /// <param name="pid">The PID of the process that no longer has to be observed.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> that can be used to monitor for cancellation requests.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        public Task StopObservingPid(int pid, CancellationToken cancellationToken)
        {
            // Sent as an action, so no return value is read, unlike StartObservingPid which
            // returns the raw reply.
            return this.InvokeAction("stopObservingPid:", new object?[] { NSKeyedArchiver.FromObject(new NSNumber(pid), null, NSKeyedArchiveOrder.Default) }, cancellationToken);
        }

        /// <summary>
        /// Causes a process running on the device to be forcibly terminated.
        /// </summary>
        /// <param name="pid">The PID of the process to be terminated.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> that can be used to monitor for cancellation requests.</param>
        public async virtual Task<object?> KillPid(int pid, CancellationToken cancellationToken)
        {
            return await Invoke("killPid:", new object?[] { NSKeyedArchiver.FromObject(new NSNumber(pid), null, this.Dispatcher.KeyedArchiveOrder) }, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Get the process identifier for the application with the specified bundle identifier.
        /// </summary>
        /// <param name="bundleIdentifier">The unique identifier of the app for which to retrieve the process identifier.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> that can be used to monitor for cancellation requests.</param>
        /// <returns>A task that represents the asynchronous operation. When the task completes, the task contains the process identifier
        /// of the application with the specified bundle identifier.</returns>
        public async virtual Task<int> GetProcessIdentifierForBundleIdentifier(string bundleIdentifier, CancellationToken cancellationToken)
        {
            // The bundle identifier goes out as a plain string, and the reply is unboxed directly
            // to int, so a missing app makes the cast throw.
            return (int)await Invoke("processIdentifierForBundleIdentifier:", new object?[] { bundleIdentifier }, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Register the handlers of this message provider.
        /// </summary>
        public override void RegisterHandlers()
        {
            // Both this selector and the next one raise ProcessDied, so subscribers can get the
            // event from either callback and must not rely on ExitCode or Signal being set.
            this.RegisterHandler("pidDiedCallback:", this.OnProcessDied);
            this.RegisterHandler("processWithPID:terminatedWithExitCode:orCrashingSignal:", this.OnProcessDiedOrCrashed);
            // Selector names must match the device's callbacks exactly, colons included, or
            // incoming messages are not routed here.
            RegisterHandler("outputReceived:fromProcess:atTime:", OnOutputReceived);
        }

        private Task OnProcessDied(uint conversationIndex, Collection<NSObject> arguments, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(arguments, nameof(arguments));
            // The callback carries exactly one archived argument, the pid; any other count throws
            // before the event is raised.
            Requires.Range(arguments.Count == 1, nameof(arguments));

            // Raised only with a ProcessId, so ExitCode and Signal stay null for this callback.
            ProcessDied?.Invoke(this, new ProcessDiedEventArgs()
            {
                ProcessId = (int)NSKeyedUnarchiver.Unarchive(arguments[0]),
            });

            return Task.CompletedTask;
        }

        private Task OnOutputReceived(uint conversationIndex, Collection<NSObject> arguments, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(arguments, nameof(arguments));
            // Arguments arrive in the order output, pid, time, and each one is unarchived
            // separately.
            Requires.Range(arguments.Count == 3, nameof(arguments));

            OutputReceived?.Invoke(this, new OutputReceivedEventArgs()
            {
                Output = (string)NSKeyedUnarchiver.Unarchive(arguments[0]),
                ProcessId = (int)NSKeyedUnarchiver.Unarchive(arguments[1]),
                Timestamp = (double)NSKeyedUnarchiver.Unarchive(arguments[2]),
            });

            return Task.CompletedTask;
        }

        private Task OnProcessDiedOrCrashed(uint conversationIndex, Collection<NSObject> arguments, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(arguments, nameof(arguments));
            // Arguments arrive in the order pid, exit code, signal; the nullable casts let either
            // the exit code or the signal be absent.
            Requires.Range(arguments.Count == 3, nameof(arguments));

            ProcessDied?.Invoke(this, new ProcessDiedEventArgs()
            {
                ProcessId = (int)NSKeyedUnarchiver.Unarchive(arguments[0]),
                ExitCode = (int?)NSKeyedUnarchiver.Unarchive(arguments[1]),
                Signal = (int?)NSKeyedUnarchiver.Unarchive(arguments[2]),
            });

            return Task.CompletedTask;
        }
    }
}
