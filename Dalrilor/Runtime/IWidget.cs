using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Numerics;
using Dalrilor.Primitives;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Represents an element in the mobile application. Creating instances of this class is expensive. You should avoid, caching and re-using instances of this class. However, using the equality operator in combination with <see cref="HashCodeString"/> allows you to compare <see cref="IWidget"/>s.
    /// </summary>
    public interface IWidget
    {
        /// <summary>
        /// Setting Parent does not, by this contract, add the widget to the parent's Children.
        /// </summary>
        IWidget Parent { get; set; }

        /// <summary>
        /// This widget followed by all of its descendants.
        /// </summary>
        IEnumerable<IWidget> SelfAndDescendants { get; }

        /// <summary>
        /// All recursive children of this widget, excluding the widget itself.
        /// </summary>
        IEnumerable<IWidget> Descendants { get; }

        /// <summary>
        /// The mobile platform this widget was read from.
        /// </summary>
        MobileOperatingSystem OperatingSystem { get; }

        /// <summary>
        /// The parent chain from this widget up to the root.
        /// </summary>
        IEnumerable<IWidget> Ancestors { get; }

        /// <summary>
        /// The direct children only; Descendants covers deeper levels.
        /// </summary>
        IList<IWidget> Children { get; }

        /// <summary>
        /// Properties read from the widget on the device.
        /// </summary>
        IDictionary<string, object> Properties { get; }

        /// <summary>
        /// Properties added locally rather than read from the device.
        /// </summary>
        IDictionary<string, object> SyntheticProperties { get; }

        /// <summary>
        /// A read-only view over both property sets; write to Properties or SyntheticProperties
        /// instead.
        /// </summary>
        IReadOnlyDictionary<string, object> AllProperties { get; }

        /// <summary>
        /// The widget class this widget was matched to.
        /// </summary>
        WidgetClass Class { get; set; }

        /// <summary>
        /// A filtered subset of widgets related to this one.
        /// </summary>
        IList<IWidget> FilteredWidgets { get; }

        /// <summary>
        /// Gets or sets the index of this widget in the view hierarchy.
        /// </summary>
        /// <value>0-based index.</value>
        int Index { get; set; }

        /// <summary>
        /// Index of this widget among web views; it has no setter, unlike Index.
        /// </summary>
        int WebViewIndex { get; }

        /// <summary>
        /// Gets or sets the unique identifier for the widget.
        /// </summary>
        /// <value>XML tag name.</value>
        string Id { get; set; }

        /// <summary>
        /// Gets or sets the simple class name for the widget.
        /// </summary>
        string ClassName { get; set; }

        /// <summary>
        /// Gets the class names for the widget.
        /// </summary>
        Collection<string> ClassNames { get; }

        /// <summary>
        /// Gets or sets the on-screen position of the widget.
        /// </summary>
        Rectangle Rectangle { get; set; }

        /// <summary>
        /// Gets or sets the text associated with the widget.
        /// </summary>
        string Text { get; set; }

        /// <summary>
        /// Gets or sets the depth of the widget in the widget tree. 0-based.
        /// </summary>
        int Depth { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether all properties for this widget were found.
        /// </summary>
        bool PropertiesLoaded { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the required properties for this widget were found.
        /// </summary>
        bool SearchPropertiesLoaded { get; set; }

        /// <summary>
        /// Gets the name of the widget.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is visible; otherwise, <c>false</c>.
        /// </value>
        bool Visible { get; set; }

        /// <summary>
        /// Gets a unique hash for the widget.
        /// </summary>
        string HashCodeString { get; }

        /// <summary>
        /// Gets the spy definition for this <see cref="IWidget"/>.
        /// </summary>
        WidgetDefinition GetSpyDefinition();
    }
}
