using Dalrilor.Primitives;
using Dalrilor.Runtime.Mouse;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Runtime.Spy
{
    /// <summary>
    /// Queries the current UI tree of an application.
    /// </summary>
    public class Spy
    {
        /// <summary>
        /// The device provider factory.
        /// </summary>
        private readonly IDeviceProviderFactory deviceProviderFactory;

        /// <summary>
        /// The <see cref="WidgetClass"/> factory.
        /// </summary>
        private readonly WidgetClassFactory widgetClassFactory;

        /// <summary>
        /// The root elements.
        /// </summary>
        private readonly Collection<SpyArea> rootElements = new Collection<SpyArea>();

        /// <summary>
        /// Initializes a new instance of the <see cref="Spy"/> class for a specific automation driver and device.
        /// </summary>
        /// <param name="driver">The <see cref="IAutomationDriver" /> with which to spy on the device.</param>
        /// <param name="device">The <see cref="IDevice"/> on which to spy.</param>
        /// <param name="deviceProviderFactory">The <see cref="IDeviceProviderFactory"/> which provides information about the device.</param>
        /// <param name="widgetClassFactory">The <see cref="WidgetClassFactory"/> which contains information about widgets.</param>
        public Spy(
            IAutomationDriver driver,
            IDevice device,
            IDeviceProviderFactory deviceProviderFactory,
            WidgetClassFactory widgetClassFactory)
        {
            this.Driver = driver ?? throw new ArgumentNullException(nameof(driver));
            this.Device = device ?? throw new ArgumentNullException(nameof(device));
            this.deviceProviderFactory = deviceProviderFactory ?? throw new ArgumentNullException(nameof(deviceProviderFactory));
            this.widgetClassFactory = widgetClassFactory ?? throw new ArgumentNullException(nameof(widgetClassFactory));
        }

        /// <summary>
        /// Gets the device on which the UI tree resides.
        /// </summary>
        public IDevice Device { get; protected set; }

        /// <summary>
        /// Gets the driver used to find the UI tree.
        /// </summary>
        public IAutomationDriver Driver { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether the <see cref="Spy"/> object is ready to use.
        /// </summary>
        public bool Initialized { get; private set; }

        /// <summary>
        /// Gets the root elements of the <see cref="Spy"/>.
        /// </summary>
        public ReadOnlyCollection<SpyArea> Root
        {
            // Each read returns a new read-only view over the live collection, so a view held by a
            // caller reflects later SpyAsync calls.
            get { return new ReadOnlyCollection<SpyArea>(this.rootElements); }
        }

        /// <summary>
        /// Refreshes the current UI tree.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the work.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> representing the asynchronous operation.
        /// </returns>
        public Task SpyAsync(CancellationToken cancellationToken)
        {
            // Both search-property loading and widget filtering are enabled.
            return this.SpyAsync(true, true, cancellationToken);
        }

        /// <summary>
        /// Refreshes the current UI tree.
        /// </summary>
        /// <param name="populateSearchProperties">
        /// A value indicating whether to refresh properties required to find the widgets.
        /// </param>
        /// <param name="filterWidgets">
        /// A value indicating whether to filter uninteresting widgets. When not filtering, <see cref="IWidget.Visible"/> fallsback to <c>true</c>.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the work.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> representing the asynchronous operation.
        /// </returns>
        public async Task SpyAsync(bool populateSearchProperties, bool filterWidgets, CancellationToken cancellationToken)
        {
            // Root is emptied before the driver call and refilled one root at a time. If the call
            // fails or is cancelled, Root stays empty or partly filled while Initialized keeps
            // whatever value it had before.
            this.rootElements.Clear();
            var widgets = await this.Driver.Spy(false, cancellationToken).ConfigureAwait(false);

            foreach (var rootWidget in widgets)
            {
                // Add widget types
                WidgetProcessor.PopulateClassProperty(rootWidget, this.widgetClassFactory);

                // Distinct on the classes and then on the properties means each search property is
                // requested only once, even when many widgets share a class or several classes
                // share a property.
                var searchProperties = rootWidget.SelfAndDescendants
                    .Where(p => p.Class != null)
                    .Select(c => c.Class)
                    .Distinct()
                    .SelectMany(c => c.SearchProperties.Select(s => c.GetWidgetProperty(s.PropertyName)).Where(w => w != null))
                    .Distinct()
                    .ToArray();

                // The search properties of the whole tree are fetched in one driver call rather
                // than once per widget.
                if (populateSearchProperties)
                {
                    // Load 'level 1' properties
                    await this.Driver.GetProperties(
                        rootWidget.SelfAndDescendants.ToArray(),
                        searchProperties,
                        cancellationToken).ConfigureAwait(false);

                    foreach (var cw in rootWidget.SelfAndDescendants)
                    {
                        // Every widget in this root is flagged, including widgets whose class
                        // added no search properties.
                        cw.SearchPropertiesLoaded = true;
                    }

                    // Indices are calculated only when the search properties have just been
                    // loaded.
                    WidgetProcessor.CalculateIndices(rootWidget);
                }

                // Filter known widgets
                if (filterWidgets)
                {
                    // This will mark specific widgets (e.g. on a web page) as hidden if they don't have content, and are not interesting
                    WidgetProcessor.FilterWidget(rootWidget, widgetClassFactory);
                }

                // Refresh screen properties
                IDeviceProvider deviceProvider = this.deviceProviderFactory.GetProvider(this.Device, false);

                // A null provider is allowed. The screen properties are then not refreshed, and
                // ViewPort keeps its previous value.
                if (deviceProvider != null)
                {
                    await deviceProvider.RefreshScreenProperties(this.Device, cancellationToken).ConfigureAwait(false);
                }

                // ViewPort is read after the refresh, so the culling in ToSpyArea uses the current
                // screen size. The refresh runs once for each root widget.
                var viewPort = this.Device.ViewPort;

                this.rootElements.Add(await rootWidget.ToSpyArea(viewPort, cancellationToken).ConfigureAwait(false));
            }

            // This is set only after every root has been converted. A failure or cancellation part
            // way through leaves it unchanged.
            this.Initialized = true;
        }

        /// <summary>
        /// Gets the <see cref="SpyArea"/> which resides at the specified coordinates.
        /// </summary>
        /// <param name="x">
        /// The X-coordinate of the point at which to find the widget.
        /// </param>
        /// <param name="y">
        /// The Y-coordinate of the point at which to find the widget.
        /// </param>
        /// <returns>
        /// An <see cref="IWidget"/> which resides at the specified coordinates, or <c>null</c> if no such widget was found.
        /// </returns>
        public SpyArea GetWidgetAtPoint(int x, int y)
        {
            this.EnsureInitialized();

            // Find the root element with the lowest index that contains the point, falling back
            // to the first root element otherwise.
            SpyArea current = Root
                .Where(root => Contains(root, x, y))
                .OrderBy(root => this.Root.IndexOf(root))
                .FirstOrDefault();

            if (current == null)
            {
                // First throws InvalidOperationException when there are no root elements, for
                // example after a SpyAsync call that returned no widgets.
                current = this.Root.First();
            }

            // The loop descends one level per pass and stops at the first area with no child that
            // contains the point. The tree is finite, so the loop ends.
            while (true)
            {
                var matchingChildren = current.Children
                    .Where(spyArea => Contains(spyArea, x, y))
                    .OrderByDescending(spyArea => current.Children.IndexOf(spyArea));

                if (matchingChildren.Count() > 0)
                {
                    current = matchingChildren.First();
                }
                else
                {
                    // No matching children were found
                    return current;
                }
            }
        }

        /// <summary>
        /// Loads the properties of a specific <see cref="SpyArea"/>.
        /// </summary>
        /// <param name="area">
        /// The <see cref="SpyArea"/> for which to load the properties.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the work.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public Task LoadProperties(SpyArea area, CancellationToken cancellationToken)
        {
            // Synthetic properties are included.
            return this.LoadProperties(area, true, cancellationToken);
        }

        /// <summary>
        /// Loads the properties of a specific <see cref="SpyArea"/>.
        /// </summary>
        /// <param name="area">
        /// The <see cref="SpyArea"/> for which to load the properties.
        /// </param>
        /// <param name="includeSyntheticProperties">
        /// Specifies whether to include synthetic properties.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the work.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public async Task LoadProperties(SpyArea area, bool includeSyntheticProperties, CancellationToken cancellationToken)
        {
            if (area == null)
            {
                throw new ArgumentNullException(nameof(area));
            }

            // Each early return leaves PropertiesLoaded false, so a later call runs these checks
            // again.
            if (area.Widget == null)
            {
                return;
            }

            var widget = area.Widget;

            // Only the first successful call reaches the driver; later calls return here.
            if (widget.PropertiesLoaded)
            {
                return;
            }

            if (widget.Class == null)
            {
                return;
            }

            if (widget.Class.IsSynthetic)
            {
                return;
            }

            await this.Driver.GetProperties(area.Widget, widget.Class.AutomationProperties.ToArray(), cancellationToken).ConfigureAwait(false);

            if (includeSyntheticProperties)
            {
                // Add synthetic properties
                foreach (var property in this.widgetClassFactory.SyntheticProperties)
                {
                    // The indexer overwrites existing values. Every name in SyntheticProperties
                    // needs an entry in SyntheticPropertyFunctions, or a KeyNotFoundException is
                    // thrown.
                    area.Widget.SyntheticProperties[property.Name] = this.widgetClassFactory.SyntheticPropertyFunctions[property.Name].Invoke(area.Widget);
                }

                foreach (var fw in widget.FilteredWidgets.ToList())
                {
                    await this.Driver.GetProperties(fw, fw.Class.AutomationProperties.ToArray(), cancellationToken).ConfigureAwait(false);

                    foreach (var property in this.widgetClassFactory.SyntheticProperties)
                    {
                        fw.Properties[property.Name] = this.widgetClassFactory.SyntheticPropertyFunctions[property.Name].Invoke(fw);
                    }

                    foreach (var p in fw.Properties)
                    {
                        widget.Properties.TryAdd(p.Key, p.Value);
                    }
                }
            }

            // This is set even when includeSyntheticProperties is false. A later call that passes
            // true then returns early at the PropertiesLoaded check and never adds the synthetic
            // properties.
            widget.PropertiesLoaded = true;
        }

        /// <summary>
        /// Throws an exception if the <see cref="Spy"/> object has not yet fetched initial data.
        /// </summary>
        private void EnsureInitialized()
        {
            if (!this.Initialized)
            {
                throw new InvalidOperationException(Properties.Resources.SpyNotInitialized);
            }
        }

        /// <summary>
        /// Determines whether the component rectangles in a <see cref="SpyArea"/> tree cover a specified point.
        /// </summary>
        /// <param name="spyArea">
        /// The <see cref="SpyArea" /> tree which contains the component rectangles.
        /// </param>
        /// <param name="x">
        /// The X-coordinate of the point to test.
        /// </param>
        /// <param name="y">
        /// The Y-coordinate of the point to test.
        /// </param>
        /// <returns>
        /// <c>true</c> if the component rectangles in the <see cref="SpyArea"/> tree cover the specified point; otherwise, <c>false</c>.
        /// </returns>
        private bool Contains(SpyArea spyArea, int x, int y)
        {
            // The area covers the point if any element it enumerates has a visible widget whose
            // rectangle holds the point. Elements without a widget never match.
            return spyArea.Any(a =>
            {
                if (a.Widget != null)
                {
                    // All four bounds are inclusive. With a System.Drawing Rectangle of X 0, Y 0,
                    // Width 100, Height 50, Right is 100 and Bottom is 50, so the point (100, 50)
                    // counts as inside. Two siblings that share an edge both contain that edge.
                    if (x >= a.Widget.Rectangle.Left)
                    {
                        if (x <= a.Widget.Rectangle.Right)
                        {
                            if (y >= a.Widget.Rectangle.Top)
                            {
                                if (y <= a.Widget.Rectangle.Bottom)
                                {
                                    return a.Widget.Visible;
                                }
                            }
                        }
                    }
                }

                return false;
            });
        }
    }
}
