using System;

namespace Dalrilor.Runtime.TestExecution
{
    /// <summary>
    /// Provides fluent extension methods on <see cref="WidgetDefinition"/> allowing developers to
    /// build <see cref="WidgetDefinition"/> instances without specific knowledge of the parameter structure.
    /// </summary>
    public static class WidgetDefinitionFluentExtensions
    {
        /// <summary>
        /// Specifies the class name that the widget derives from.
        /// </summary>
        /// <param name="widget">The widget definition.</param>
        /// <param name="className">The name of the class that should be evaluated by the automation tool.</param>
        /// <returns>The <paramref name="widget"/> instance enabling continued fluent invocation of more extension methods.</returns>
        public static WidgetDefinition Class(this WidgetDefinition widget, string className)
        {
            if (widget == null)
            {
                throw new ArgumentNullException(nameof(widget));
            }

            // Overwrites any class name set earlier; the other builders add to Properties instead.
            widget.ClassName = className;
            return widget;
        }

        /// <summary>
        /// Specifies the text the widget has been marked with.
        /// </summary>
        /// <param name="widget">The widget definition.</param>
        /// <param name="text">The text to match.</param>
        /// <returns>The <paramref name="widget"/> instance enabling continued fluent invocation of more extension methods.</returns>
        public static WidgetDefinition Marked(this WidgetDefinition widget, string text)
        {
            if (widget == null)
            {
                throw new ArgumentNullException(nameof(widget));
            }

            // Stored under the key "marked"; repeating a builder with the same key depends on how
            // Properties handles duplicate keys.
            widget.Properties.Add("marked", text);
            return widget;
        }

        /// <summary>
        /// Specifies the ID of the widget as specified by the developer.
        /// </summary>
        /// <param name="widget">The widget definition.</param>
        /// <param name="id">The ID to match.</param>
        /// <returns>The <paramref name="widget"/> instance enabling continued fluent invocation of more extension methods.</returns>
        public static WidgetDefinition Id(this WidgetDefinition widget, string id)
        {
            if (widget == null)
            {
                throw new ArgumentNullException(nameof(widget));
            }

            widget.Properties.Add("id", id);
            return widget;
        }

        /// <summary>
        /// Creates a new <see cref="WidgetDefinition"/> that represents a sibling <see cref="WidgetDefinition"/>
        /// to the one being called and inheriting its parent's definition.
        /// </summary>
        /// <param name="widget">The widget definition.</param>
        /// <returns>A new <see cref="WidgetDefinition"/> instance.</returns>
        public static WidgetDefinition Sibling(this WidgetDefinition widget)
        {
            // No null check here; the new instance is built from the given one by the
            // WidgetDefinition constructor.
            return new WidgetDefinition(widget);
        }

        /// <summary>
        /// Specifies the text as its content.
        /// </summary>
        /// <param name="widget">The widget definition.</param>
        /// <param name="text">The text to match</param>
        /// <returns>The <paramref name="widget"/> instance enabling continued fluent invocation of more extension methods.</returns>
        public static WidgetDefinition Text(this WidgetDefinition widget, string text)
        {
            if (widget == null)
            {
                throw new ArgumentNullException(nameof(widget));
            }

            widget.Properties.Add("text", text);
            return widget;
        }

        /// <summary>
        /// Specifies the index attribute to the widget, allowing multiple <see cref="WidgetDefinition"/>
        /// instances to be searched for and differentiated upon.
        /// </summary>
        /// <param name="widget">The widget definition.</param>
        /// <param name="index">The index of the widget</param>
        /// <returns>The <paramref name="widget"/> instance enabling continued fluent invocation of more extension methods.</returns>
        public static WidgetDefinition Index(this WidgetDefinition widget, int index)
        {
            if (widget == null)
            {
                throw new ArgumentNullException(nameof(widget));
            }

            // The index is sent as its string form, e.g. 3 becomes "3".
            widget.Properties.Add("index", index.ToString());
            return widget;
        }

        /// <summary>
        /// Specifies a generic property as part of the <see cref="WidgetDefinition"/> to enable a developer
        /// fluent building with proprietary driver values.
        /// </summary>
        /// <typeparam name="T">The type of the property value to be specified.</typeparam>
        /// <param name="widget">The widget definition.</param>
        /// <param name="propertyName">The name of the property to be passed to the driver</param>
        /// <param name="propertyValue">The value of the property to be passed to the driver</param>
        /// <returns>The <paramref name="widget"/> instance enabling continued fluent invocation of more extension methods.</returns>
        public static WidgetDefinition Property<T>(this WidgetDefinition widget, string propertyName, T propertyValue)
        {
            if (widget == null)
            {
                throw new ArgumentNullException(nameof(widget));
            }

            // Values are stored as strings via ToString, so a null reference-type value throws
            // NullReferenceException.
            widget.Properties.Add(propertyName, propertyValue.ToString());
            return widget;
        }
    }
}
