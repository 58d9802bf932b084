using Dalrilor.Primitives;
using Dalrilor.Runtime.Spy;
using System;
using System.Linq;
using System.Threading;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// A recorder that records an interface hierarchy, allowing users to reproduce user interface manipulations at a later time.
    /// </summary>
    public class Recorder : IRecorderClient
    {
        private readonly WidgetClassFactory widgetClassFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="Recorder"/> class.
        /// </summary>
        /// <param name="device">
        /// The device to record on.
        /// </param>
        /// <param name="deviceProvider">
        /// The device provider responsible for managing <paramref name="device"/>.
        /// </param>
        /// <param name="widgetClassFactory">
        /// The widget class factory to use to create class instance for the widget instanes of the current
        /// device provider.
        /// </param>
        public Recorder(IDevice device, IDeviceProvider deviceProvider, WidgetClassFactory widgetClassFactory)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            if (deviceProvider == null)
            {
                throw new ArgumentNullException(nameof(deviceProvider));
            }

            this.Device = device;
            this.DeviceProvider = deviceProvider;
            this.widgetClassFactory = widgetClassFactory;
        }

        /// <summary>
        /// Raised when the Recorder successfully records an action.
        /// </summary>
        public event EventHandler<ActionRecordedEventArgs> ActionRecorded;

        /// <summary>
        /// Gets the device that is being recorded.
        /// </summary>
        public IDevice Device { get; private set; }

        /// <summary>
        /// Used to refresh screen properties and build the spy area for Device.
        /// </summary>
        public IDeviceProvider DeviceProvider { get; private set; }

        /// <summary>
        /// Runs synchronously and blocks on the provider calls below. With no ActionRecorded
        /// subscriber it returns before doing any of that work.
        /// </summary>
        public void OnActionRecorded(RecorderAction action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // No subscriber: skip the root, index and screen computations.
            if (this.ActionRecorded == null)
            {
                return;
            }

            var widget = action.Widget;

            // We recorded the action, but its widget was not attached to a root node.
            // Let's do that now.
            IWidget root = widget.GetRoot();

            // Calculate the widget instance ID's, indices, etc.
            WidgetProcessor.CalculateIndices(root);
            // Runs on the root, so the whole tree is processed, not only the recorded widget.
            WidgetProcessor.FilterWidget(root, this.widgetClassFactory);

            // Determine a couple basic properties of the screen to record..
            this.DeviceProvider.RefreshScreenProperties(this.Device, CancellationToken.None).Wait();
            // Blocks on the async call. Failures surface wrapped in AggregateException.
            var area = root.ToSpyArea(this.Device, this.DeviceProvider, CancellationToken.None).Result;
            WidgetProcessor.CalculateSyntheticProperties(area, this.widgetClassFactory);

            // Single throws InvalidOperationException if the recorded widget has no entry in the
            // area, or has more than one.
            SpyArea foundArea = area.Where(r => r.Widget == widget).Single();

            // Handlers receive the area entry of the recorded widget, not the widget itself.
            this.ActionRecorded.Invoke(this, new ActionRecordedEventArgs(action.Action, foundArea, action.ActionData));
        }
    }
}
