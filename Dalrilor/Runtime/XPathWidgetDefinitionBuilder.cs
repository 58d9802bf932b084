/*
 * Builds a WidgetDefinition from a parsed XPath expression. Leaf calls produce small definitions:
 * a string literal becomes a property keyed by the empty string, and an attribute becomes a
 * property with an empty value. Operator with Eq joins two such definitions into one name and
 * value pair. JoinStep chains steps through Parent links, and a // marker turns the next step into
 * a descendant match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using CodePlex.XPathParser;

namespace Dalrilor.Runtime
{
    internal class XPathWidgetDefinitionBuilder : IXPathBuilder<WidgetDefinition>
    {
        public void StartBuild()
        {
        }
        public WidgetDefinition EndBuild(WidgetDefinition result)
        {
            return result;
        }
        public WidgetDefinition String(string value)
        {
            string text = value;
            if (!string.IsNullOrEmpty(text))
            {
                text = text.Replace("&apos;", "'");
            }
            return new WidgetDefinition
            {
                Properties = 
				{ 
					{ string.Empty,
					text }
				}
            };
        }
        public WidgetDefinition Number(string value)
        {
            // Positional predicates count from 1 in XPath but Index counts from 0, as in
            // CalculateChildIndices, so [3] stores 2. int.Parse throws on anything that is not a
            // whole number.
            return new WidgetDefinition
            {
                Properties = 
				{ 
					{ "Index",
					 (int.Parse(value) - 1).ToString()}
				}
            };
        }
        public WidgetDefinition Operator(XPathOperator op, WidgetDefinition left, WidgetDefinition right)
        {
            WidgetDefinition widgetDefinition = new WidgetDefinition();
            if (op == XPathOperator.Eq)
            {
                // Eq takes the key from the left side's first property and the value from the
                // right side's first. For @name='OK' the left gives name with an empty value and
                // the right gives an empty key with OK, so the result is name = OK.
                widgetDefinition.Properties.Add(left.Properties.First<KeyValuePair<string, string>>().Key, right.Properties.First<KeyValuePair<string, string>>().Value);
                return widgetDefinition;
            }
            if (op != XPathOperator.And)
            {
                throw new NotImplementedException();
            }
            // And merges the properties of both sides into one new definition.
            foreach (KeyValuePair<string, string> property in left.Properties)
            {
                widgetDefinition.Properties.Add(property.Key, property.Value);
            }
            foreach (KeyValuePair<string, string> property in right.Properties)
            {
                widgetDefinition.Properties.Add(property.Key, property.Value);
            }
            return widgetDefinition;
        }
        public WidgetDefinition Axis(XPathAxis xpathAxis, XPathNodeType nodeType, string prefix, string name)
        {
            WidgetDefinition widgetDefinition = new WidgetDefinition();
            if (!string.IsNullOrEmpty(prefix))
            {
                throw new NotImplementedException();
            }
            if (xpathAxis == XPathAxis.Child && nodeType == XPathNodeType.Element)
            {
                widgetDefinition.Axis = WidgetAxis.Child;
                widgetDefinition.ClassName = this.UnescapeClassName(name);
            }
            else if (xpathAxis == XPathAxis.Child && nodeType == XPathNodeType.Text)
            {
                widgetDefinition.Properties.Add("text()", string.Empty);
            }
            else if (xpathAxis == XPathAxis.DescendantOrSelf && nodeType == XPathNodeType.All)
            {
                widgetDefinition.Axis = WidgetAxis.Descendant;
            }
            else
            {
                if (xpathAxis == XPathAxis.Attribute && nodeType == XPathNodeType.Attribute)
                {
                    widgetDefinition.Properties.Add(name, string.Empty);
                    return widgetDefinition;
                }
                // A root step yields null, which JoinStep then sets as the Parent of the first
                // real step.
                if (xpathAxis == XPathAxis.Root)
                {
                    return null;
                }
                throw new NotImplementedException();
            }
            return widgetDefinition;
        }
        public WidgetDefinition JoinStep(WidgetDefinition left, WidgetDefinition right)
        {
            // A descendant marker from // adds no node of its own; it only marks the next step as
            // a descendant. Any other left step becomes the parent of the topmost definition in
            // the right chain, reached through Root().
            if (left != null && left.Axis == WidgetAxis.Descendant)
            {
                right.Axis = WidgetAxis.Descendant;
            }
            else
            {
                right.Root().Parent = left;
            }
            return right;
        }
        public WidgetDefinition Predicate(WidgetDefinition node, WidgetDefinition condition, bool reverseStep)
        {
            // The condition's properties are copied onto the node; reverseStep is not used.
            foreach (KeyValuePair<string, string> property in condition.Properties)
            {
                node.Properties.Add(property.Key, property.Value);
            }
            return node;
        }
        public WidgetDefinition Variable(string prefix, string name)
        {
            throw new NotImplementedException();
        }
        public WidgetDefinition Function(string prefix, string name, IList<WidgetDefinition> args)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// .. in a class name turns back into $, reversing XPathStringBuilder.EscapeClassName.
        /// </summary>
        private string UnescapeClassName(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            return value.Replace("..", "$");
        }
    }
}
