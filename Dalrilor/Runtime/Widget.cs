using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using Dalrilor.Primitives;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// A widget of a UI tree read from a device. The drivers derive their own widgets from it;
    /// the server uses it as is for the groups it makes up when it collapses nested layouts.
    /// </summary>
    public class Widget : IWidget
    {
        private readonly WidgetClassFactory widgetClassFactory;

        private WidgetClass widgetClass;

        /// <summary>
        /// Initializes a new instance of the <see cref="Widget"/> class.
        /// </summary>
        /// <param name="widgetClassFactory">The factory that gives the widget its
        /// <see cref="Class"/> when none is set.</param>
        public Widget(WidgetClassFactory widgetClassFactory)
        {
            this.widgetClassFactory = widgetClassFactory ?? throw new ArgumentNullException(nameof(widgetClassFactory));
            this.Children = new List<IWidget>();
            this.FilteredWidgets = new List<IWidget>();
            this.Properties = new Dictionary<string, object>();
            this.SyntheticProperties = new Dictionary<string, object>();
            this.ClassNames = new Collection<string>();
        }

        /// <inheritdoc/>
        public IWidget Parent { get; set; }

        /// <inheritdoc/>
        public IEnumerable<IWidget> SelfAndDescendants => new IWidget[] { this }.Concat(this.Descendants);

        /// <inheritdoc/>
        public IEnumerable<IWidget> Descendants => this.Children.SelectMany(c => c.SelfAndDescendants);

        /// <inheritdoc/>
        public MobileOperatingSystem OperatingSystem { get; protected set; }

        /// <inheritdoc/>
        public IEnumerable<IWidget> Ancestors
        {
            get
            {
                for (IWidget current = this.Parent; current != null; current = current.Parent)
                {
                    yield return current;
                }
            }
        }

        /// <inheritdoc/>
        public IList<IWidget> Children { get; }

        /// <inheritdoc/>
        public IDictionary<string, object> Properties { get; }

        /// <inheritdoc/>
        public IDictionary<string, object> SyntheticProperties { get; }

        /// <summary>
        /// Gets a copy of <see cref="Properties"/> and <see cref="SyntheticProperties"/> together;
        /// where both hold a name, the value read from the device wins.
        /// </summary>
        public IReadOnlyDictionary<string, object> AllProperties
        {
            get
            {
                Dictionary<string, object> all = new Dictionary<string, object>(this.Properties);

                foreach (KeyValuePair<string, object> property in this.SyntheticProperties)
                {
                    all.TryAdd(property.Key, property.Value);
                }

                return new ReadOnlyDictionary<string, object>(all);
            }
        }

        /// <summary>
        /// Gets or sets the class of the widget. Until one is set or found, reading it asks the
        /// factory for the class of <see cref="ClassName"/> or <see cref="ClassNames"/>.
        /// </summary>
        public WidgetClass Class
        {
            get
            {
                return this.widgetClass ?? (this.widgetClass = this.widgetClassFactory.GetWidgetClass(this));
            }

            set
            {
                this.widgetClass = value;
            }
        }

        /// <inheritdoc/>
        public IList<IWidget> FilteredWidgets { get; }

        /// <inheritdoc/>
        public int Index { get; set; }

        /// <summary>
        /// Gets or sets the index of the widget among web views; drivers that read web views
        /// set it.
        /// </summary>
        public int WebViewIndex { get; protected set; }

        /// <inheritdoc/>
        public string Id { get; set; }

        /// <inheritdoc/>
        public string ClassName { get; set; }

        /// <inheritdoc/>
        public Collection<string> ClassNames { get; }

        /// <inheritdoc/>
        public Rectangle Rectangle { get; set; }

        /// <inheritdoc/>
        public string Text { get; set; }

        /// <inheritdoc/>
        public int Depth { get; set; }

        /// <inheritdoc/>
        public bool PropertiesLoaded { get; set; }

        /// <inheritdoc/>
        public bool SearchPropertiesLoaded { get; set; }

        /// <summary>
        /// Gets the name of the widget: its <see cref="Id"/>, or its <see cref="ClassName"/> when
        /// it has no id.
        /// </summary>
        public string Name => string.IsNullOrEmpty(this.Id) ? this.ClassName : this.Id;

        /// <inheritdoc/>
        public bool Visible { get; set; }

        /// <summary>
        /// Gets a hash of the widget. Drivers return the hash the device gives the widget. A
        /// widget made up on the server stands for the first widget it replaced (see
        /// <see cref="FilteredWidgets"/>) and returns its hash, or else a hash of the object.
        /// </summary>
        public virtual string HashCodeString => this.FilteredWidgets.Count > 0 ? this.FilteredWidgets[0].HashCodeString : RuntimeHelpers.GetHashCode(this).ToString();

        /// <summary>
        /// Gets the definition the spy uses to find the widget again. Drivers return one that
        /// names the widget on the device; a widget made up on the server returns that of the
        /// first widget it replaced, or else one that matches its class name.
        /// </summary>
        /// <returns>The definition.</returns>
        public virtual WidgetDefinition GetSpyDefinition()
        {
            return this.FilteredWidgets.Count > 0 ? this.FilteredWidgets[0].GetSpyDefinition() : new WidgetDefinition(this.ClassName);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
