/*
 * Turns a widget definition and its chain of parents into a UI query string for the Frank or
 * Calabash dialect. The string overload creates a builder and calls the builder overload. That
 * overload writes the parent first by recursion, so ancestors appear left to right, joined by "
 * descendant ". At each level it writes a class selector, then one name:value filter per property,
 * using the widget class from the factory to decide whether a value is quoted, and finally any
 * index filter.
 */
namespace Dalrilor.Automation.Calabash
{
    using System;
    using System.Reflection;
    using System.Text;
    using Dalrilor.Runtime;

    /// <summary>
    /// Provides extension methods for the <see cref="WidgetDefinition"/> class.
    /// </summary>
    public static class WidgetDefinitionExtensions
    {
        /// <summary>
        /// When no class name is given, the asterisk is the class wildcard for Calabash and view is
        /// the wildcard for Frank.
        /// </summary>
        private const string AllClassesWildcardAndroid = "*";
        private const string AllClassesWildcardFrank = "view";
        /// <summary>
        /// Prefix written only before a root widget whose IgnoreVisibility is set.
        /// </summary>
        private const string AllPrefix = "all";

        /// <summary>
        /// Converts the widget definition to a Frank UI query.
        /// </summary>
        /// <param name="widget">
        /// The widget.
        /// </param>
        /// <param name="dialect">
        /// The dialect.
        /// </param>
        /// <param name="widgetClassFactory">
        /// The object used to create the widget classes.
        /// </param>
        /// <returns>
        /// A string containing the query.
        /// </returns>
        public static string ToUIQuery(this WidgetDefinition widget, Dialect dialect, WidgetClassFactory widgetClassFactory)
        {
            var queryBuilder = new StringBuilder();
            widget.ToUIQuery(queryBuilder, dialect, widgetClassFactory);
            return queryBuilder.ToString();
        }

        /// <summary>
        /// Converts the widget definition to a Frank UI query.
        /// </summary>
        /// <param name="widget">
        /// The widget.
        /// </param>
        /// <param name="uiQueryBuilder">
        /// The <see cref="StringBuilder"/> used to contain the query.
        /// </param>
        /// <param name="dialect">
        /// The dialect.
        /// </param>
        /// <param name="widgetClassFactory">
        /// The object used to create the widget classes.
        /// </param>
        public static void ToUIQuery(this WidgetDefinition widget, StringBuilder uiQueryBuilder, Dialect dialect, WidgetClassFactory widgetClassFactory)
        {
            // The three reference arguments are checked before this level appends anything;
            // dialect is validated only when a class selector is chosen.
            if (widget == null)
            {
                throw new ArgumentNullException(nameof(widget));
            }

            if (widgetClassFactory == null)
            {
                throw new ArgumentNullException(nameof(widgetClassFactory));
            }

            if (uiQueryBuilder == null)
            {
                throw new ArgumentNullException(nameof(uiQueryBuilder));
            }

            WidgetClass widgetClass;

            // The parent's text comes first, so a Frank parent A with child B yields "view:'A'
            // descendant view:'B'", each part followed by its own filters.
            if (widget.Parent != null)
            {
                widget.Parent.ToUIQuery(uiQueryBuilder, dialect, widgetClassFactory);

                // Child and Descendant both map to the descendant operator; any other axis throws
                // NotSupportedException after the parent text has already been appended.
                switch (widget.Axis)
                {
                    case WidgetAxis.Child:
                    case WidgetAxis.Descendant:
                        uiQueryBuilder.Append(" descendant ");
                        break;

                    default:
                        throw new NotSupportedException(string.Format("The axis {0} is not supported", widget.Axis));
                }
            }
            else if (widget.IgnoreVisibility)
            {
                // Only a root widget can get the all prefix; IgnoreVisibility is not consulted for
                // a widget that has a parent.
                uiQueryBuilder.Append(AllPrefix);
                uiQueryBuilder.Append(' ');
            }

            widgetClass = null;

            // Without a class name, the dialect's wildcard is written and the base class, UIView
            // or View from the factory, supplies the property types.
            if (string.IsNullOrEmpty(widget.ClassName))
            {
                switch (dialect)
                {
                    case Dialect.Frank:
                        uiQueryBuilder.Append(AllClassesWildcardFrank);
                        widgetClass = widgetClassFactory.GetWidgetClass("UIView");
                        break;

                    case Dialect.Calabash:
                        uiQueryBuilder.Append(AllClassesWildcardAndroid);
                        widgetClass = widgetClassFactory.GetWidgetClass("View");
                        break;

                    // A dialect other than Frank or Calabash throws ArgumentOutOfRangeException.
                    default:
                        throw new ArgumentOutOfRangeException(nameof(dialect));
                }
            }
            else
            {
                switch (dialect)
                {
                    case Dialect.Frank:
                        // Frank wraps the class as view:'Name', while Calabash writes the name
                        // bare.
                        uiQueryBuilder.AppendFormat("view:'{0}'", widget.ClassName);
                        break;

                    case Dialect.Calabash:
                        uiQueryBuilder.Append(widget.ClassName);
                        break;

                    default:
                        throw new ArgumentOutOfRangeException(nameof(dialect));
                }

                // If the factory returns null for this class, no property type is known below and
                // every value is quoted.
                widgetClass = widgetClassFactory.GetWidgetClass(widget.ClassName);
            }

            // A value of -1 means no index filter; the index property is held back so that it is
            // written last, whatever its position among the properties.
            int index = -1;

            foreach (var property in widget.Properties)
            {
                if (string.Equals(property.Key, "index", StringComparison.OrdinalIgnoreCase))
                {
                    // int.Parse throws on a non-numeric value; if index occurs twice, the last
                    // value wins, and a value of -1 writes no index filter.
                    index = int.Parse(property.Value);
                    continue;
                }

                bool isValueType = false;
                Type propertyType = null;

                string name = property.Key;

                // A type is known only when both the widget class and the named property are
                // found; otherwise isValueType stays false.
                if (widgetClass != null)
                {
                    WidgetProperty widgetProperty = null;
                    widgetProperty = widgetClass.GetWidgetProperty(property.Key);

                    if (widgetProperty != null)
                    {
                        isValueType = widgetProperty.Type.GetTypeInfo().IsValueType;
                        propertyType = widgetProperty.Type;
                    }
                }

                // Empty or whitespace values are skipped for string properties and for id in any
                // casing, so no id:'' filter appears; properties of other types still write empty
                // values.
                if (propertyType == typeof(string) || string.Equals(name, "id", StringComparison.OrdinalIgnoreCase))
                {
                    if (string.IsNullOrWhiteSpace(property.Value))
                    {
                        continue;
                    }
                }

                // The leading space separates each filter from the class selector or from the
                // previous filter.
                uiQueryBuilder.Append(' ');

                // Calabash gets a lowercase id only for the exact key Id; other casings pass
                // through unchanged.
                if (dialect == Dialect.Calabash && name == "Id")
                {
                    name = "id";
                }

                // Value-type properties are written unquoted, such as a bool Enabled with value
                // true giving Enabled:true; strings and unknown types are quoted, such as
                // text:'OK'.
                if (isValueType)
                {
                    uiQueryBuilder.AppendFormat("{0}:{1}", name, EscapeApostrophe(property.Value));
                }
                else
                {
                    uiQueryBuilder.AppendFormat("{0}:'{1}'", name, EscapeApostrophe(property.Value));
                }
            }

            // Written after all other filters, for example view:'UILabel' text:'OK' index:2.
            if (index != -1)
            {
                uiQueryBuilder.AppendFormat(" index:{0}", index);
            }
        }

        /// <summary>
        /// Backslash-escapes apostrophes, so it's becomes it\'s, in quoted and unquoted values
        /// alike; null is returned unchanged.
        /// </summary>
        private static string EscapeApostrophe(string value)
        {
            if (value == null)
            {
                return value;
            }

            return value.Replace("'", "\\'");
        }
    }
}
