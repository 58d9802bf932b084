using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// A class of widgets (such as android.widget.Button or UIButton): the properties the drivers
    /// can read and write on its widgets, and the properties that tell its widgets apart. A class
    /// takes over the properties of its base class. Read from a "WidgetClass" XML element; see
    /// <see cref="WidgetClassFactory"/> for the format.
    /// </summary>
    public class WidgetClass
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WidgetClass"/> class from a "WidgetClass"
        /// XML element.
        /// </summary>
        /// <param name="element">The element.</param>
        public WidgetClass(XElement element)
        {
            if (element == null)
            {
                throw new System.ArgumentNullException(nameof(element));
            }

            this.Name = (string)element.Attribute("Name");
            this.BaseClassName = (string)element.Attribute("BaseClass");
            this.IsGroup = (bool?)element.Attribute("IsGroup") ?? false;
            this.IsSynthetic = (bool?)element.Attribute("IsSynthetic") ?? false;
            this.Properties = element.Elements("Property").Select(p => new WidgetProperty(p)).ToList();
            this.SearchProperties = new List<SearchProperty>();
        }

        /// <summary>
        /// Gets the full name of the class.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the name of the base class, or <see langword="null"/> for a root class.
        /// </summary>
        public string BaseClassName { get; }

        /// <summary>
        /// Gets or sets the base class, once the factory has loaded it.
        /// </summary>
        [JsonIgnore]
        public WidgetClass BaseClass { get; set; }

        /// <summary>
        /// Gets a value indicating whether widgets of this class only group other widgets
        /// (layouts); nested groups are collapsed before a search.
        /// </summary>
        public bool IsGroup { get; }

        /// <summary>
        /// Gets a value indicating whether the widgets of this class are made up on the server
        /// (they have no counterpart on the device whose properties could be read).
        /// </summary>
        public bool IsSynthetic { get; }

        /// <summary>
        /// Gets the properties this class declares itself.
        /// </summary>
        public IList<WidgetProperty> Properties { get; }

        /// <summary>
        /// Gets the search properties this class declares itself.
        /// </summary>
        public IList<SearchProperty> SearchProperties { get; }

        /// <summary>
        /// Gets the properties of this class and of its base classes. A property declared again
        /// under the same name replaces that of the base class.
        /// </summary>
        public IEnumerable<WidgetProperty> AutomationProperties
        {
            get
            {
                IEnumerable<WidgetProperty> inherited = this.BaseClass == null ? Enumerable.Empty<WidgetProperty>() : this.BaseClass.AutomationProperties;
                return this.Properties.Concat(inherited).Distinct(new WidgetPropertyNameComparer());
            }
        }

        /// <summary>
        /// Gets the search properties that apply to widgets of this class: its own, and those of
        /// base classes declared with <see cref="SearchPropertyScope.Descendants"/>. For each
        /// property name the declaration nearest to this class decides, so a subclass that
        /// declares a property again with <see cref="SearchPropertyScope.Self"/> or
        /// <see cref="SearchPropertyScope.StopInheritance"/> keeps it from its own subclasses.
        /// </summary>
        public IEnumerable<SearchProperty> AllSearchPropertyDefinitions
        {
            get
            {
                HashSet<string> seen = new HashSet<string>();
                List<SearchProperty> result = new List<SearchProperty>();

                for (WidgetClass current = this; current != null; current = current.BaseClass)
                {
                    foreach (SearchProperty searchProperty in current.SearchProperties)
                    {
                        if (seen.Add(searchProperty.PropertyName) && (current == this || searchProperty.Scope == SearchPropertyScope.Descendants))
                        {
                            result.Add(searchProperty);
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Gets a property of this class or of its base classes by name.
        /// </summary>
        /// <param name="name">The name of the property (case-sensitive).</param>
        /// <returns>The property, or <see langword="null"/> if the class has none of that name.</returns>
        public WidgetProperty GetWidgetProperty(string name)
        {
            return this.AutomationProperties.FirstOrDefault(p => string.Equals(p.Name, name));
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
