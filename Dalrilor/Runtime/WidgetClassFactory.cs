using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Holds the known widget classes, which the widget providers load from XML, and finds the
    /// class of a widget.
    /// </summary>
    /// <remarks>
    /// <para>A widget classes document lists classes under any root element; each
    /// "Property" child is read by <see cref="WidgetProperty(XElement)"/>. IsGroup and
    /// IsSynthetic are optional and default to false; BaseClass is optional.</para>
    /// <code>
    /// &lt;WidgetClasses&gt;
    ///   &lt;WidgetClass Name="android.widget.TextView" BaseClass="android.view.View" IsGroup="false" IsSynthetic="false"&gt;
    ///     &lt;Property Name="text" Type="string" HasGetter="true" HasSetter="true" Getter="getText" Setter="setText" OverridesParentProperty="false" /&gt;
    ///   &lt;/WidgetClass&gt;
    /// &lt;/WidgetClasses&gt;
    /// </code>
    /// <para>A search properties document names classes of the same or an earlier load; each
    /// "SearchProperty" child is read by <see cref="SearchProperty(XElement)"/>, where Scope is
    /// the number of a <see cref="SearchPropertyScope"/> (0 Self, 1 Descendants,
    /// 2 StopInheritance).</para>
    /// <code>
    /// &lt;SearchProperties&gt;
    ///   &lt;WidgetClass Name="android.widget.TextView"&gt;
    ///     &lt;SearchProperty PropertyName="text" Scope="1" /&gt;
    ///   &lt;/WidgetClass&gt;
    /// &lt;/SearchProperties&gt;
    /// </code>
    /// <para>A class loaded again under the same name replaces the earlier one. After every
    /// load each class is linked to its base class, if that is loaded by then.</para>
    /// </remarks>
    public class WidgetClassFactory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WidgetClassFactory"/> class with no
        /// classes.
        /// </summary>
        public WidgetClassFactory()
        {
            this.WidgetClasses = new Dictionary<string, WidgetClass>();
            this.SyntheticProperties = new List<WidgetProperty>();
            this.SyntheticPropertyFunctions = new Dictionary<string, Func<IWidget, object>>();
        }

        /// <summary>
        /// Gets the loaded classes, by full class name.
        /// </summary>
        public IDictionary<string, WidgetClass> WidgetClasses { get; }

        /// <summary>
        /// Gets the properties that are computed on the server for every widget rather than read
        /// from the device. Each needs a function of the same name in
        /// <see cref="SyntheticPropertyFunctions"/>. None are registered by default.
        /// </summary>
        public IList<WidgetProperty> SyntheticProperties { get; }

        /// <summary>
        /// Gets the functions that compute the <see cref="SyntheticProperties"/>, by property name.
        /// </summary>
        public IDictionary<string, Func<IWidget, object>> SyntheticPropertyFunctions { get; }

        /// <summary>
        /// Loads widget classes without search properties.
        /// </summary>
        /// <param name="widgetClasses">A stream holding a widget classes document.</param>
        public void Load(Stream widgetClasses)
        {
            this.Load(widgetClasses, null);
        }

        /// <summary>
        /// Loads widget classes and their search properties. The caller keeps ownership of the
        /// streams.
        /// </summary>
        /// <param name="widgetClasses">A stream holding a widget classes document.</param>
        /// <param name="searchProperties">A stream holding a search properties document, or
        /// <see langword="null"/>.</param>
        public void Load(Stream widgetClasses, Stream searchProperties)
        {
            if (widgetClasses == null)
            {
                throw new ArgumentNullException(nameof(widgetClasses));
            }

            foreach (XElement element in XDocument.Load(widgetClasses).Root.Elements("WidgetClass"))
            {
                WidgetClass widgetClass = new WidgetClass(element);
                this.WidgetClasses[widgetClass.Name] = widgetClass;
            }

            if (searchProperties != null)
            {
                foreach (XElement element in XDocument.Load(searchProperties).Root.Elements("WidgetClass"))
                {
                    string name = (string)element.Attribute("Name");

                    if (!this.WidgetClasses.TryGetValue(name, out WidgetClass widgetClass))
                    {
                        throw new InvalidDataException($"The search properties name the widget class {name}, which is not loaded.");
                    }

                    foreach (XElement searchProperty in element.Elements("SearchProperty"))
                    {
                        widgetClass.SearchProperties.Add(new SearchProperty(searchProperty));
                    }
                }
            }

            foreach (WidgetClass widgetClass in this.WidgetClasses.Values)
            {
                if (widgetClass.BaseClassName != null && this.WidgetClasses.TryGetValue(widgetClass.BaseClassName, out WidgetClass baseClass))
                {
                    widgetClass.BaseClass = baseClass;
                }
            }
        }

        /// <summary>
        /// Gets a class by its full name or, failing that, by its name without namespace (so
        /// "Button" finds android.widget.Button).
        /// </summary>
        /// <param name="className">The class name.</param>
        /// <returns>The class, or <see langword="null"/> if none is loaded under that name.</returns>
        public WidgetClass GetWidgetClass(string className)
        {
            if (className == null)
            {
                return null;
            }

            if (this.WidgetClasses.TryGetValue(className, out WidgetClass widgetClass))
            {
                return widgetClass;
            }

            return this.WidgetClasses.Values.FirstOrDefault(c => this.GetClassNameWithoutNamespace(c.Name) == className);
        }

        /// <summary>
        /// Gets the class of a widget: the class of its class name or, when that is not loaded,
        /// of the first of its <see cref="IWidget.ClassNames"/> (the class hierarchy the device
        /// reports, nearest first) that is.
        /// </summary>
        /// <param name="widget">The widget.</param>
        /// <returns>The class, or <see langword="null"/> if none of the names is loaded.</returns>
        public WidgetClass GetWidgetClass(IWidget widget)
        {
            if (widget == null)
            {
                throw new ArgumentNullException(nameof(widget));
            }

            return new[] { widget.ClassName }.Concat(widget.ClassNames).Select(this.GetWidgetClass).FirstOrDefault(c => c != null);
        }

        /// <summary>
        /// Returns the part of a class name after the last dot, so android.widget.Button gives
        /// Button; a name without a dot is returned unchanged.
        /// </summary>
        /// <param name="className">The class name.</param>
        /// <returns>The class name without its namespace.</returns>
        public string GetClassNameWithoutNamespace(string className)
        {
            if (string.IsNullOrEmpty(className))
            {
                return className;
            }

            return className.Substring(className.LastIndexOf('.') + 1);
        }
    }
}
