using Dalrilor.Primitives;
using Dalrilor.Runtime.Extensions;
using Dalrilor.Runtime.Mouse;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Runtime.Spy
{
    /// <summary>
    /// Provides extension methods for the <see cref="IWidget"/> interface.
    /// </summary>
    public static class WidgetExtensions
    {
        /// <summary>
        /// Returns the root <see cref="IWidget"/> in which a specific <see cref="IWidget"/> resides.
        /// </summary>
        /// <param name="widget">
        /// The <see cref="IWidget"/> for which to find the root.
        /// </param>
        /// <returns>
        /// The root <see cref="IWidget"/>, or the <paramref name="widget"/> itself if it has no parent.
        /// </returns>
        public static IWidget GetRoot(this IWidget widget)
        {
            // There is no null check here. A null widget causes a NullReferenceException when
            // Parent is read.
            IWidget current = widget;

            while (current.Parent != null)
            {
                current = current.Parent;
            }

            return current;
        }

        /// <summary>
        /// Converts the properties of a specified <see cref="IWidget"/> into a <see cref="SpyArea"/>
        /// object. This method recurses into sub-widgets.
        /// </summary>
        /// <param name="widget">
        /// The <see cref="IWidget"/> that should be converted to a <see cref="SpyArea"/>.
        /// </param>
        /// <param name="device">
        /// The <see cref="IDevice"/> on which the UI tree resides.
        /// </param>
        /// <param name="deviceProvider">
        /// The <see cref="IDeviceProvider"/> for the device.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the work.
        /// </param>
        /// <returns>
        /// The <see cref="SpyArea"/> equivalent of the <paramref name="widget"/>.
        /// </returns>
        public static async Task<SpyArea> ToSpyArea(this IWidget widget, IDevice device, IDeviceProvider deviceProvider, CancellationToken cancellationToken)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            // ViewPort is read at call time, so the culling uses the device's current size.
            return await widget.ToSpyArea(device.ViewPort, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Converts the properties of a specified <see cref="IWidget"/> into a <see cref="SpyArea"/>
        /// object. This method recurses into sub-widgets.
        /// </summary>
        /// <param name="widget">
        /// The <see cref="IWidget"/> that should be converted to a <see cref="SpyArea"/>.
        /// </param>
        /// <param name="viewPort">
        /// The rectangle which describes the size of the device on which the UI tree resides.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the work.
        /// </param>
        /// <returns>
        /// The <see cref="SpyArea"/> equivalent of the <paramref name="widget"/>.
        /// </returns>
        public static Task<SpyArea> ToSpyArea(this IWidget widget, Rectangle viewPort, CancellationToken cancellationToken)
        {
            // A null parent makes the resulting area a root.
            return widget.ToSpyArea(viewPort, null, cancellationToken);
        }

        /// <summary>
        /// Returns all of the search properties of an <see cref="IWidget"/> as a string.
        /// </summary>
        /// <param name="widget">
        /// The <see cref="IWidget"/> for which to return the search properties.
        /// </param>
        /// <param name="property">
        /// The <see cref="WidgetProperty"/> which defines the property to return.
        /// </param>
        /// <returns>
        /// The value of the widget property as a string.
        /// </returns>
        public static string GetPropertyValueAsString(this IWidget widget, WidgetProperty property)
        {
            if (widget == null)
            {
                throw new ArgumentNullException(nameof(widget));
            }

            if (property == null)
            {
                throw new ArgumentNullException(nameof(property));
            }

            // Null is returned both for a missing property and for a property stored as null, so
            // callers cannot tell the two apart.
            if (widget.AllProperties.ContainsKey(property.Name))
            {
                if (widget.AllProperties[property.Name] != null)
                {
                    return widget.AllProperties[property.Name].ToString();
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a <see cref="WidgetDefinition"/> describing a specific <see cref="IWidget"/>. The <see cref="WidgetDefinition"/> contains
        /// the <see cref="SearchProperty"/> values for a specific widget, as well as for the parents, but it doesn't contain information
        /// to uniquely identify the widget.
        /// </summary>
        /// <param name="widget">
        /// The <see cref="IWidget"/> for which to return the <see cref="WidgetDefinition"/>.
        /// </param>
        /// <returns>
        /// The <see cref="WidgetDefinition"/> that describes the widget.
        /// </returns>
        public static WidgetDefinition GetWidgetDefinition(this IWidget widget)
        {
            if (widget == null)
            {
                throw new ArgumentNullException(nameof(widget));
            }

            if (widget.Class == null)
            {
                // The recursion below repeats this check for every ancestor, so this exception can
                // come from any widget up the parent chain that has no Class.
                throw new ArgumentOutOfRangeException(nameof(widget));
            }

            var widgetDefinition = new WidgetDefinition();

            if (widget.Parent != null)
            {
                widgetDefinition.Parent = widget.Parent.GetWidgetDefinition();
            }

            widgetDefinition.ClassName = widget.ClassName;

            foreach (var property in widget.GetSearchProperties())
            {
                // Convert.ToString turns a null value into an empty string, so a missing search
                // property is stored as "".
                widgetDefinition.Properties.Add(property.Key, Convert.ToString(property.Value));
            }

            return widgetDefinition;
        }

        /// <summary>
        /// Returns all of the search properties of an <see cref="IWidget"/>.
        /// </summary>
        /// <param name="widget">
        /// The <see cref="IWidget"/> for which to return the search properties.
        /// </param>
        /// <returns>
        /// A <see cref="IReadOnlyDictionary{TKey, TValue}"/> that contains the names of
        /// the search properties, and their values.
        /// </returns>
        public static IReadOnlyDictionary<string, object> GetSearchProperties(this IWidget widget)
        {
            if (widget == null)
            {
                throw new ArgumentNullException(nameof(widget));
            }

            if (widget.Class == null)
            {
                // A widget without a class gets an empty dictionary, never null.
                return new ReadOnlyDictionary<string, object>(new Dictionary<string, object>());
            }

            var properties = widget.AllProperties;

            // Definitions whose property is not in AllProperties map to null. If two search
            // property definitions share a PropertyName, ToDictionary throws ArgumentException.
            return new ReadOnlyDictionary<string, object>(widget.Class.AllSearchPropertyDefinitions
                .Select(searchProperty => new { searchProperty, searchProperty.PropertyName })
                .Select(a => new KeyValuePair<string, object>(a.PropertyName, properties.ContainsKey(a.PropertyName) ? properties[a.PropertyName] : null))
                .ToDictionary(x => x.Key, x => x.Value));
        }

        /// <summary>
        /// Returns the values of all search properties.
        /// </summary>
        /// <param name="widget">
        /// The <see cref="IWidget"/> for which to fetch search properties.
        /// </param>
        /// <returns>
        /// <see cref="IEnumerable{T}"/> of <see cref="object"/>s which represent the values of the search properties.
        /// </returns>
        public static IEnumerable<object> GetSearchPropertyValues(this IWidget widget)
        {
            if (widget == null)
            {
                throw new ArgumentNullException(nameof(widget));
            }

            return widget.GetSearchProperties().Values;
        }

        /// <summary>
        /// Returns the values of all search properties as a string.
        /// </summary>
        /// <param name="widget">
        /// The <see cref="IWidget"/> for which to fetch search properties.
        /// </param>
        /// <returns>
        /// A <see cref="string"/> which represents the values of the search properties.
        /// </returns>
        public static string GetSearchPropertyValuesString(this IWidget widget)
        {
            // Null is not checked here; GetSearchPropertyValues throws ArgumentNullException for a
            // null widget.
            IEnumerable<object> propertyValues = widget.GetSearchPropertyValues();
            StringBuilder stringBuilder = new StringBuilder();

            foreach (var propertyValue in propertyValues)
            {
                // A null value appends nothing, but the separator still follows it. For example,
                // the values "OK", null and 3 give "OK;;3;".
                stringBuilder.Append(propertyValue);
                stringBuilder.Append(";");
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Returns the suggested XPath (.NET XML path) to select a widget.
        /// </summary>
        /// <param name="widget">
        /// The <see cref="IWidget"/> for which to return the XPath.
        /// </param>
        /// <param name="widgetsByClass">A dictionary of all widgets - indexed by class names. Used to calculate
        /// the index of the specified <paramref name="widget"/>.</param>
        /// <param name="widgetsById">A dictionary of all widgets - indexed by identifiers. Used to calculate
        /// the index of the specified <paramref name="widget"/>.</param>
        /// <param name="widgetClassFactory">The factory used to create <see cref="WidgetClass"/> definitions.</param>
        /// <returns>
        /// A string which represents the XPath by which a widget can be retrieved.
        /// </returns>
        public static string SuggestedXPath(this IWidget widget, Dictionary<string, List<IWidget>> widgetsByClass, Dictionary<string, List<IWidget>> widgetsById, WidgetClassFactory widgetClassFactory)
        {
            if (widget == null)
            {
                throw new ArgumentNullException(nameof(widget));
            }

            return widget.SuggestedWidgetDefinition(widgetsByClass, widgetsById, widgetClassFactory).ToXPath();
        }

        /// <summary>
        /// Gets the suggested <see cref="WidgetDefinition"/> that unambiguously describes a <see cref="IWidget"/>.
        /// </summary>
        /// <param name="widget">
        /// The <see cref="IWidget"/> for which to get the best <see cref="WidgetDefinition"/>.
        /// </param>
        /// <param name="widgetsByClass">A dictionary of all widgets - indexed by class names. Used to calculate
        /// the index of the specified <paramref name="widget"/>.</param>
        /// <param name="widgetsById">A dictionary of all widgets - indexed by identifiers. Used to calculate
        /// the index of the specified <paramref name="widget"/>.</param>
        /// <param name="widgetClassFactory">The factory used to create <see cref="WidgetClass"/> definitions.</param>
        /// <returns>
        /// The suggested <see cref="WidgetDefinition"/> for the <paramref name="widget"/>.
        /// </returns>
        public static WidgetDefinition SuggestedWidgetDefinition(this IWidget widget, Dictionary<string, List<IWidget>> widgetsByClass, Dictionary<string, List<IWidget>> widgetsById, WidgetClassFactory widgetClassFactory)
        {
            if (widget == null)
            {
                throw new ArgumentNullException(nameof(widget));
            }

            if (widgetClassFactory == null)
            {
                throw new ArgumentNullException(nameof(widgetClassFactory));
            }

            // The definition carries the class name without its namespace.
            var widgetDefinition = new WidgetDefinition(widgetClassFactory.GetClassNameWithoutNamespace(widget.ClassName));

            // A null or empty Id adds no "marked" property, and matching then relies on the class
            // alone.
            if (!string.IsNullOrEmpty(widget.Id))
            {
                widgetDefinition.Properties.Add("marked", widget.Id);
            }

            var allWidgets = widget.GetAll(widgetsByClass, widgetsById);

            // Index is added only when the class and Id match more than one widget. It is the
            // zero-based position in GetAll's list: with three matches and the widget second,
            // Index is "1".
            if (allWidgets.Count > 1)
            {
                widgetDefinition.Properties.Add("Index", allWidgets.IndexOf(widget).ToString());
            }

            return widgetDefinition;
        }

        /// <summary>
        /// Returns all of the <see cref="IWidget"/>s which match a specific <see cref="IWidget"/>.
        /// </summary>
        /// <param name="widget">
        /// The <see cref="IWidget"/> for which which matches are retrieved.
        /// </param>
        /// <param name="widgetsByClass">A dictionary which contains all <see cref="IWidget"/>s in the UI tree,
        /// indexed by their class names.</param>
        /// <param name="widgetsById">A dictionary which contains all <see cref="IWidget"/>s in the UI tree,
        /// indexed by their identifiers.</param>
        /// <returns>
        /// A <see cref="List{T}"/> of <see cref="IWidget"/>s which contains all <see cref="IWidget"/>s with
        /// the same values for <see cref="IWidget.ClassName"/>, <see cref="IWidget.Id"/> as in
        /// <paramref name="widget"/>.
        /// </returns>
        public static List<IWidget> GetAll(this IWidget widget, Dictionary<string, List<IWidget>> widgetsByClass = null, Dictionary<string, List<IWidget>> widgetsById = null)
        {
            if (widget == null)
            {
                throw new ArgumentNullException(nameof(widget));
            }

            // The dictionaries are used only when both are given. Their indexers throw
            // KeyNotFoundException if the widget's Id, or its ClassName when it has no Id, is not
            // a key, so both must cover the whole tree.
            if (widgetsByClass != null && widgetsById != null)
            {
                if (!string.IsNullOrEmpty(widget.Id))
                {
                    return new List<IWidget>(widgetsById[widget.Id].Where(w => Match(widget, w)));
                }
                else
                {
                    // Only candidates filed under this widget's own ClassName are considered, even
                    // though Match would also accept widgets that list the class in ClassNames.
                    return new List<IWidget>(widgetsByClass[widget.ClassName].Where(w => Match(widget, w)));
                }
            }
            else
            {
                // Without the dictionaries the whole tree is scanned from its root, so each call
                // costs time proportional to the tree size.
                IWidget current = widget;

                while (current.Parent != null)
                {
                    current = current.Parent;
                }

                return new List<IWidget>(current.SelfAndDescendants.Where(w => Match(widget, w)));
            }
        }

        /// <summary>
        /// Determines whether a candidate <see cref="IWidget"/> matches an original <see cref="IWidget"/>.
        /// </summary>
        /// <param name="original">
        /// The <see cref="IWidget"/> to match against.
        /// </param>
        /// <param name="candidate">
        /// The <see cref="IWidget"/> to test.
        /// </param>
        /// <returns>
        /// <c>true</c> if the candidate has the class and identifier of the original; otherwise, <c>false</c>.
        /// </returns>
        public static bool Match(IWidget original, IWidget candidate)
        {
            if (original == null)
            {
                throw new ArgumentNullException(nameof(original));
            }

            if (candidate == null)
            {
                throw new ArgumentNullException(nameof(candidate));
            }

            // The class test is one-sided: a candidate also matches when its ClassNames contain
            // the original's ClassName. The Ids are compared with ==, so a null Id and an empty Id
            // do not match each other.
            return
                (candidate.ClassName == original.ClassName || candidate.ClassNames.Contains(original.ClassName))
                    && candidate.Id == original.Id;
        }

        /// <summary>
        /// Converts a <see cref="IWidget"/> and its visible sub-widgets into a <see cref="SpyArea"/> tree.
        /// </summary>
        /// <param name="widget">
        /// The <see cref="IWidget"/> to convert.
        /// </param>
        /// <param name="viewPort">
        /// The rectangle which describes the size of the device on which the UI tree resides.
        /// </param>
        /// <param name="parent">
        /// The parent <see cref="SpyArea"/>, or <c>null</c> for a root.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the work.
        /// </param>
        /// <returns>
        /// The <see cref="SpyArea"/> equivalent of the <paramref name="widget"/>, or <c>null</c> if no widget was given.
        /// </returns>
        private static async Task<SpyArea> ToSpyArea(this IWidget widget, Rectangle viewPort, SpyArea parent, CancellationToken cancellationToken)
        {
            if (widget == null)
            {
                return null;
            }

            var area = new SpyArea();
            area.Widget = widget;
            area.Parent = parent;

            foreach (var child in widget.Children)
            {
                // Only the child's top-left corner is tested against the viewport width and
                // height. With a width of 1080, a child at X 1080 is kept and one at X 1081 is
                // dropped together with all its descendants. Negative coordinates are always kept.
                if (child.Rectangle.X <= viewPort.Width && child.Rectangle.Y <= viewPort.Height)
                {
                    area.Children.Add(await child.ToSpyArea(viewPort, area, cancellationToken).ConfigureAwait(false));
                    // Cancellation is checked after each child is converted, so a cancelled
                    // conversion throws and no partial tree is returned.
                    cancellationToken.ThrowIfCancellationRequested();
                }
            }

            return area;
        }

        /// <summary>
        /// Converts a <see cref="IWidget"/> into a <see cref="SpyArea"/> tree, using the view port of a device.
        /// </summary>
        /// <param name="widget">
        /// The <see cref="IWidget"/> to convert.
        /// </param>
        /// <param name="device">
        /// The <see cref="IDevice"/> on which the UI tree resides.
        /// </param>
        /// <param name="parent">
        /// The parent <see cref="SpyArea"/>, or <c>null</c> for a root.
        /// </param>
        /// <param name="deviceProvider">
        /// The <see cref="IDeviceProvider"/> for the device.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the work.
        /// </param>
        /// <returns>
        /// The <see cref="SpyArea"/> equivalent of the <paramref name="widget"/>.
        /// </returns>
        private static async Task<SpyArea> ToSpyArea(this IWidget widget, IDevice device, SpyArea parent, IDeviceProvider deviceProvider, CancellationToken cancellationToken)
        {
            if (widget == null)
            {
                throw new ArgumentNullException(nameof(widget));
            }

            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            if (deviceProvider == null)
            {
                throw new ArgumentNullException(nameof(deviceProvider));
            }

            // All three arguments must be non-null; only the device's ViewPort is used in the
            // conversion.
            return await widget.ToSpyArea(device.ViewPort, parent, cancellationToken).ConfigureAwait(false);
        }
    }
}
