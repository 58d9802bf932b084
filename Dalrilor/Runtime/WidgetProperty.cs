/*
 * Describes one widget property and converts it to and from a Property XML element, with its type
 * stored as one of thirteen C# keywords. The XML constructor and ToXElement are paired, and
 * GetType and GetTypeName map the same keywords in both directions, so a property read from XML
 * writes back the same Type name. Equality and hashing use only Name, Getter, Setter and Type.
 * Properties that differ just in Description or in their flags therefore count as equal.
 */
using System;
using System.Xml.Linq;

namespace Dalrilor.Runtime
{
    public class WidgetProperty
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public Type Type { get; set; }
        public bool HasGetter { get; set; }
        public bool HasSetter { get; set; }
        public string Getter { get; set; }
        public string Setter { get; set; }
        public bool IsIs { get; set; }
        public bool OverridesParentProperty { get; set; }
        public WidgetProperty()
        {
        }
        public WidgetProperty(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }
            // The string casts yield null for a missing attribute. A missing Type attribute
            // reaches GetType as null, matches no case and throws.
            this.Name = (string)element.Attribute("Name");
            this.Description = (string)element.Attribute("Description");
            this.Type = WidgetProperty.GetType((string)element.Attribute("Type"));
            // The bool casts throw when HasGetter, HasSetter or OverridesParentProperty is
            // missing; only IsIs is optional and reads as false when absent.
            this.HasGetter = (bool)element.Attribute("HasGetter");
            this.HasSetter = (bool)element.Attribute("HasSetter");
            this.IsIs = (element.Attribute("IsIs") != null && (bool)element.Attribute("IsIs"));
            this.Getter = (string)element.Attribute("Getter");
            this.Setter = (string)element.Attribute("Setter");
            this.OverridesParentProperty = (bool)element.Attribute("OverridesParentProperty");
        }
        public override string ToString()
        {
            return this.Name;
        }
        /// <summary>
        /// XElement skips the null entries, so null strings and a null Type are left out, while the
        /// four flags, IsIs included, are always written.
        /// </summary>
        public XElement ToXElement()
        {
            return new XElement("Property",
                (this.Name == null) ? null : new XAttribute("Name",this.Name),
                (this.Description == null) ? null : new XAttribute("Description",this.Description),
                (this.Type == null) ? null : new XAttribute("Type",this.GetTypeName(this.Type)),
                new XAttribute("HasGetter",this.HasGetter),
                new XAttribute("HasSetter",this.HasSetter),
                new XAttribute("IsIs",this.IsIs),
                (this.Getter == null) ? null : new XAttribute("Getter",this.Getter),
                (this.Setter == null) ? null : new XAttribute("Setter",this.Setter),
                new XAttribute("OverridesParentProperty",this.OverridesParentProperty));
        }
        public override bool Equals(object obj)
        {
            WidgetProperty widgetProperty = obj as WidgetProperty;
            // Two nulls count as equal in each compared field. string.Equals and object.Equals
            // already return true for two nulls, so the explicit null checks do not change the
            // result.
            return widgetProperty != null && ((this.Name == null && widgetProperty.Name == null) || string.Equals(this.Name, widgetProperty.Name)) && ((this.Getter == null && widgetProperty.Getter == null) || string.Equals(this.Getter, widgetProperty.Getter)) && ((this.Setter == null && widgetProperty.Setter == null) || string.Equals(this.Setter, widgetProperty.Setter)) && ((this.Type == null && widgetProperty.Type == null) || object.Equals(this.Type, widgetProperty.Type));
        }
        public override int GetHashCode()
        {
            int nameHash = this.Name == null ? 0 : this.Name.GetHashCode();
            int getterHash = this.Getter == null ? 0 : this.Getter.GetHashCode();
            int setterHash = this.Setter == null ? 0 : this.Setter.GetHashCode();
            int typeHash = this.Type == null ? 0 : this.Type.GetHashCode();
            // Combines the four hashes with seed 17 and multiplier 23 over the same fields Equals
            // compares, so equal properties hash alike. With all four null the result is 17 * 23^4
            // = 4757297.
            return (((17 * 23 + nameHash) * 23 + getterHash) * 23 + setterHash) * 23 + typeHash;
        }
        /// <summary>
        /// Accepts only these keywords, compared case-sensitively; any other name, null included,
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        private static Type GetType(string typeName)
        {
            switch (typeName)
            {
                case "byte":
                    return typeof(byte);
                case "short":
                    return typeof(short);
                case "ushort":
                    return typeof(ushort);
                case "int":
                    return typeof(int);
                case "uint":
                    return typeof(uint);
                case "long":
                    return typeof(long);
                case "ulong":
                    return typeof(ulong);
                case "float":
                    return typeof(float);
                case "double":
                    return typeof(double);
                case "char":
                    return typeof(char);
                case "string":
                    return typeof(string);
                case "bool":
                    return typeof(bool);
                case "void":
                    return typeof(void);
            }
            throw new ArgumentOutOfRangeException(nameof(typeName));
        }
        /// <summary>
        /// Reverses GetType over the same thirteen types. Any other Type throws, so ToXElement
        /// fails for a property whose Type lies outside this set.
        /// </summary>
        private string GetTypeName(Type type)
        {
            if (type == typeof(byte))
            {
                return "byte";
            }
            if (type == typeof(short))
            {
                return "short";
            }
            if (type == typeof(ushort))
            {
                return "ushort";
            }
            if (type == typeof(int))
            {
                return "int";
            }
            if (type == typeof(uint))
            {
                return "uint";
            }
            if (type == typeof(long))
            {
                return "long";
            }
            if (type == typeof(ulong))
            {
                return "ulong";
            }
            if (type == typeof(float))
            {
                return "float";
            }
            if (type == typeof(double))
            {
                return "double";
            }
            if (type == typeof(char))
            {
                return "char";
            }
            if (type == typeof(string))
            {
                return "string";
            }
            if (type == typeof(bool))
            {
                return "bool";
            }
            if (!(type == typeof(void)))
            {
                throw new ArgumentOutOfRangeException(nameof(type));
            }
            return "void";
        }
    }
}
