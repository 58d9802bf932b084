using Claunia.PropertyList;
using Dalrilor.iOS.Instruments.Archives;
using Dalrilor.iOS.Instruments.Channels;
using Dalrilor.iOS.Instruments.Channels.ProcessControl;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Devices.iOS.Instruments
{
    public class ProcessControlChannel : Channel, IProcessControlChannel
    {
        /// <summary>
        /// The name under which the control channel opens this channel.
        /// </summary>
        public const string Identifier = "com.apple.instruments.server.services.processcontrol";

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessControlChannel"/> class.
        /// </summary>
        /// <param name="dispatcher">The dispatcher that owns this channel.</param>
        /// <param name="channelIndex">The index of this channel.</param>
        public ProcessControlChannel(IDispatcher dispatcher, int channelIndex)
            : base(dispatcher, channelIndex)
        {
        }

        /// <summary>
        /// Opens the process control channel through <paramref name="controlChannel"/>.
        /// </summary>
        public static async Task<ProcessControlChannel> Create(ControlChannel controlChannel, int channelIndex, CancellationToken cancellationToken)
        {
            if (controlChannel == null)
            {
                throw new ArgumentNullException(nameof(controlChannel));
            }

            await controlChannel.RequestChannel(channelIndex, Identifier, cancellationToken).ConfigureAwait(false);
            return new ProcessControlChannel(controlChannel.Dispatcher, channelIndex);
        }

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
            return (int)await InvokeMethod("launchSuspendedProcessWithDevicePath:bundleIdentifier:environment:arguments:options:", cancellationToken, new object?[] { devicePath, bundleIdentifier, environment, arguments, options })
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Launches an application with the given command line; for automation it stays suspended
        /// until <see cref="ResumePid"/>.
        /// </summary>
        public virtual Task<int> LaunchSuspendedProcess(string devicePath, string bundleIdentifier, IEnumerable<string> arguments, bool forAutomation, CancellationToken cancellationToken)
        {
            var argumentArray = new InstrumentsMutableArray();
            foreach (var argument in arguments ?? Enumerable.Empty<string>())
            {
                argumentArray.Add(argument);
            }

            return this.LaunchSuspendedProcess(
                devicePath,
                bundleIdentifier,
                new InstrumentsMutableDictionary(),
                argumentArray,
                new InstrumentsMutableDictionary() { { "StartSuspendedKey", forAutomation ? 1 : 0 } },
                cancellationToken);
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
            return await InvokeMethod("startObservingPid:", cancellationToken, new object?[] { NSKeyedArchiver.FromObject(new NSNumber(pid), null, this.Dispatcher.KeyedArchiveOrder) })
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Resumes a process that LaunchSuspendedProcess left suspended; the reply is awaited but
        /// ignored.
        /// </summary>
        public async Task ResumePid(int pid, CancellationToken cancellationToken)
        {
            await InvokeMethod("resumePid:", cancellationToken, new object?[] { NSKeyedArchiver.FromObject(new NSNumber(pid), null, NSKeyedArchiveOrder.Default) })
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
            return this.InvokeAction("stopObservingPid:", cancellationToken, new object?[] { NSKeyedArchiver.FromObject(new NSNumber(pid), null, NSKeyedArchiveOrder.Default) });
        }

        /// <summary>
        /// Causes a process running on the device to be forcibly terminated.
        /// </summary>
        /// <param name="pid">The PID of the process to be terminated.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> that can be used to monitor for cancellation requests.</param>
        public async virtual Task<object?> KillPid(int pid, CancellationToken cancellationToken)
        {
            return await InvokeMethod("killPid:", cancellationToken, new object?[] { NSKeyedArchiver.FromObject(new NSNumber(pid), null, this.Dispatcher.KeyedArchiveOrder) })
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
            return (int)await InvokeMethod("processIdentifierForBundleIdentifier:", cancellationToken, new object?[] { bundleIdentifier })
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Reads the callbacks the device sends on this channel (output and process deaths) until
        /// the process <paramref name="pid"/> ends or the connection closes.
        /// </summary>
        public virtual async Task WaitForProcessExit(int pid, CancellationToken cancellationToken)
        {
            bool exited = false;
            EventHandler<ProcessDiedEventArgs> handler = (sender, e) => exited |= e.ProcessId == pid;
            this.ProcessDied += handler;

            try
            {
                MethodInvokeRequestReceivedEventArgs request;
                while (!exited && (request = await this.Dispatcher.ReadMethodInvokeRequest(cancellationToken, (uint)this.ChannelIndex, null).ConfigureAwait(false)) != null)
                {
                    this.HandleMethodInvokeRequest(this, request);
                }
            }
            finally
            {
                this.ProcessDied -= handler;
            }
        }

        /// <summary>
        /// Routes the device's callbacks to <see cref="OutputReceived"/> and <see cref="ProcessDied"/>.
        /// Selector names must match the device's callbacks exactly, colons included.
        /// </summary>
        public override void HandleMethodInvokeRequest(object sender, MethodInvokeRequestReceivedEventArgs e)
        {
            // Both this selector and the next one raise ProcessDied, so subscribers can get the
            // event from either callback and must not rely on ExitCode or Signal being set.
            switch (e.Name)
            {
                case "pidDiedCallback:":
                    this.OnProcessDied(e.Arguments);
                    break;
                case "processWithPID:terminatedWithExitCode:orCrashingSignal:":
                    this.OnProcessDiedOrCrashed(e.Arguments);
                    break;
                case "outputReceived:fromProcess:atTime:":
                    this.OnOutputReceived(e.Arguments);
                    break;
            }
        }

        private void OnProcessDied(IReadOnlyList<object> arguments)
        {
            // The callback carries exactly one archived argument, the pid; any other count throws
            // before the event is raised.
            RequireCount(arguments, 1);

            // Raised only with a ProcessId, so ExitCode and Signal stay null for this callback.
            ProcessDied?.Invoke(this, new ProcessDiedEventArgs()
            {
                ProcessId = Convert.ToInt32(arguments[0]),
            });
        }

        private void OnOutputReceived(IReadOnlyList<object> arguments)
        {
            // Arguments arrive in the order output, pid, time, and each one is unarchived
            // separately.
            RequireCount(arguments, 3);

            OutputReceived?.Invoke(this, new OutputReceivedEventArgs()
            {
                Output = (string)arguments[0],
                ProcessId = Convert.ToInt32(arguments[1]),
                Timestamp = Convert.ToDouble(arguments[2]),
            });
        }

        private void OnProcessDiedOrCrashed(IReadOnlyList<object> arguments)
        {
            // Arguments arrive in the order pid, exit code, signal; the nullable casts let either
            // the exit code or the signal be absent.
            RequireCount(arguments, 3);

            ProcessDied?.Invoke(this, new ProcessDiedEventArgs()
            {
                ProcessId = Convert.ToInt32(arguments[0]),
                ExitCode = (int?)arguments[1],
                Signal = (int?)arguments[2],
            });
        }
    
        private static void RequireCount(IReadOnlyList<object> arguments, int count)
        {
            if (arguments == null || arguments.Count != count)
            {
                throw new ArgumentOutOfRangeException(nameof(arguments));
            }
        }
    }
}
