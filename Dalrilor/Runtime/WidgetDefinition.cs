using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using CodePlex.XPathParser;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Describes which widgets to look for: a class name and property values for one step, and
    /// through <see cref="Parent"/> the steps above it. The drivers turn the chain into a query
    /// (a UI query for Calabash and Frank, an XPath for web views); the locator strategies build
    /// it from what a WebDriver client sends.
    /// </summary>
    public class WidgetDefinition
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WidgetDefinition"/> class that matches
        /// widgets of any class.
        /// </summary>
        public WidgetDefinition()
        {
            this.Properties = new Dictionary<string, string>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WidgetDefinition"/> class that matches
        /// widgets of one class.
        /// </summary>
        /// <param name="className">The class name the widgets must have.</param>
        public WidgetDefinition(string className)
            : this()
        {
            this.ClassName = className;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WidgetDefinition"/> class for a sibling of
        /// another definition: it has the same parent and axis, and no class or properties yet.
        /// </summary>
        /// <param name="sibling">The definition whose parent and axis to take.</param>
        public WidgetDefinition(WidgetDefinition sibling)
            : this()
        {
            this.Parent = sibling.Parent;
            this.Axis = sibling.Axis;
        }

        /// <summary>
        /// Gets or sets the class name the widgets must have; <see langword="null"/> matches any
        /// class.
        /// </summary>
        public string ClassName { get; set; }

        /// <summary>
        /// Gets the property values the widgets must have, by property name.
        /// </summary>
        public IDictionary<string, string> Properties { get; }

        /// <summary>
        /// Gets or sets the definition of the widget(s) this step is searched in, or
        /// <see langword="null"/> to search the whole tree.
        /// </summary>
        public WidgetDefinition Parent { get; set; }

        /// <summary>
        /// Gets or sets how this step relates to <see cref="Parent"/>.
        /// </summary>
        public WidgetAxis Axis { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether hidden widgets match as well. The drivers read
        /// it on the root of the chain.
        /// </summary>
        public bool IgnoreVisibility { get; set; }

        /// <summary>
        /// Returns the first step of the chain: the definition that has no parent.
        /// </summary>
        /// <returns>The root definition, or this definition when it has no parent.</returns>
        public WidgetDefinition Root()
        {
            WidgetDefinition current = this;

            while (current.Parent != null)
            {
                current = current.Parent;
            }

            return current;
        }

        /// <summary>
        /// Writes the chain as an XPath relative to the tree, such as
        /// <c>LinearLayout//Button[@text='OK']</c>: each step is its class name (* for any
        /// class), its properties are a predicate, and steps are joined as descendants. Callers
        /// put "//" in front. <see cref="WidgetDefinitionExtensions.FromXPath"/> reads it back.
        /// </summary>
        /// <returns>The XPath.</returns>
        public string ToXPath()
        {
            XPathStringBuilder builder = new XPathStringBuilder();
            string step = builder.Axis(XPathAxis.Self, XPathNodeType.Element, null, this.ClassName ?? "*");
            string condition = null;

            foreach (KeyValuePair<string, string> property in this.Properties)
            {
                string test = builder.Axis(XPathAxis.Attribute, XPathNodeType.Attribute, property.Key, builder.String(property.Value));
                condition = condition == null ? test : builder.Operator(XPathOperator.And, condition, test);
            }

            if (condition != null)
            {
                step = builder.Predicate(step, condition, false);
            }

            return this.Parent == null ? step : builder.JoinStep(this.Parent.ToXPath(), step);
        }

        /// <summary>
        /// Returns the XPath of the chain (see <see cref="ToXPath"/>), for logs.
        /// </summary>
        /// <returns>The XPath.</returns>
        public override string ToString()
        {
            return this.ToXPath();
        }
    }
}
