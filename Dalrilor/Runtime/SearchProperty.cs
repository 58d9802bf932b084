using System;
using System.Xml.Linq;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Represents a property uses when searching for a specific widget instance.
    /// </summary>
    public class SearchProperty
    {
        /// <summary>
        /// For building instances in code. PropertyName stays null and Scope keeps its default
        /// value.
        /// </summary>
        public SearchProperty()
        {

        }

        public SearchProperty(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            // A missing attribute gives null.
            this.PropertyName = (string)element.Attribute("PropertyName");
            // The explicit int conversion throws if Scope is missing or not an integer. The value
            // is cast without checking that it is a defined member.
            this.Scope = (SearchPropertyScope)(int)element.Attribute("Scope");
        }

        /// <summary>
        /// Gets or sets the name of the property.
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// Gets or sets the interhgerence scope to use when searching for this property.
        /// </summary>
        public SearchPropertyScope Scope { get; set; }

        /// <summary>
        /// A null PropertyName omits the attribute, so reading the element back gives null again.
        /// </summary>
        public XElement ToXElement()
        {
            return new XElement(
                  "SearcProperty",
                  this.PropertyName == null ? null : new XAttribute("PropertyName", this.PropertyName),
                  new XAttribute("Scope", (int)this.Scope));
        }

        public override string ToString() => this.PropertyName;
    }
}
