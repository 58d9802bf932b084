/*
 * Turns application-state and memory notifications on or off on the device, and raises
 * AppStateChanged for each incoming application-state callback. Each toggle sends one action whose
 * only argument is the flag. Callbacks reach OnApplicationStateNotification only after
 * RegisterHandlers has mapped the selector to it.
 */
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

namespace Dalrilor.iOS.Instruments.Channels.MobileNotifications
{
    public class MobileNotificationsChannel : RemoteServerChannel
    {
        /// <summary>
        /// The logger used by this instance.
        /// </summary>
        private readonly ILogger<MobileNotificationsChannel> logger;

        public MobileNotificationsChannel(RemoteServerDispatcher dispatcher, uint channelId, ILogger<MobileNotificationsChannel> logger)
            : base(dispatcher, channelId, logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Occurs when the state of an application has changed.
        /// </summary>
        public event EventHandler<AppStateChangedEventArgs> AppStateChanged;

        /// <summary>
        /// The flag is sent as the only argument, and no reply value is read.
        /// </summary>
        public async Task ToggleApplicationStateNotifications(bool enabled, CancellationToken cancellationToken)
        {
            await this.InvokeAction("setApplicationStateNotificationsEnabled:", new object[]
            {
                enabled
            },
            cancellationToken);
        }

        public async Task ToggleMemoryNotifications(bool enabled, CancellationToken cancellationToken)
        {
            await this.InvokeAction("setMemoryNotificationsEnabled:", new object[]
            {
                enabled
            },
            cancellationToken);
        }

        /// <summary>
        /// Register the handlers of this message provider.
        /// </summary>
        public override void RegisterHandlers()
        {
            // The selector must match the device's callback name exactly, including the trailing
            // colon, or the callback is never routed here.
            RegisterHandler("applicationStateNotification:", this.OnApplicationStateNotification);
        }

        private Task OnApplicationStateNotification(uint conversationIndex, Collection<NSObject> arguments, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(arguments, nameof(arguments));
            // Exactly one argument is required; any other count throws before an event is raised.
            Requires.Range(arguments.Count == 1, nameof(arguments));

            // The argument is a keyed archive. Its unarchived root must be a Dictionary<string,
            // object>, or the cast throws. Handlers run synchronously, before the returned task
            // exists.
            this.AppStateChanged?.Invoke(
                this,
                new AppStateChangedEventArgs(new AppState((Dictionary<string, object>)NSKeyedUnarchiver.Unarchive(arguments[0]))));

            // All the work is synchronous, so an already completed task is returned.
            return Task.CompletedTask;
        }
    }
}
