/*
 * Turns a parsed XPath expression back into a string and handles only a few node kinds. Numbers,
 * variables, functions and every operator but And throw NotImplementedException. Class names and
 * string literals are escaped in the ways that XPathWidgetDefinitionBuilder reverses.
 */
using CodePlex.XPathParser;
using System;
using System.Collections.Generic;
using System.Xml.XPath;

namespace Dalrilor.Runtime
{
    public class XPathStringBuilder : IXPathBuilder<string>
    {
        public virtual void StartBuild()
        {
        }
        public virtual string EndBuild(string result)
        {
            return result;
        }
        public virtual string String(string value)
        {
            return string.Format("'{0}'", this.Escape(value));
        }
        public virtual string Number(string value)
        {
            throw new NotImplementedException();
        }
        public virtual string Operator(XPathOperator op, string left, string right)
        {
            if (op != XPathOperator.And)
            {
                throw new NotImplementedException();
            }
            return left + " and " + right;
        }
        /// <summary>
        /// A self element step yields just the escaped class name. An attribute step writes prefix
        /// to the left of = and name to the right, adding @ unless prefix ends with (); a prefix of
        /// text() therefore gives text()=name.
        /// </summary>
        public virtual string Axis(XPathAxis xpathAxis, XPathNodeType nodeType, string prefix, string name)
        {
            if (xpathAxis == XPathAxis.Self && nodeType == XPathNodeType.Element)
            {
                return this.EscapeClassName(name);
            }
            if (xpathAxis == XPathAxis.Attribute && nodeType == XPathNodeType.Attribute)
            {
                if (prefix == null)
                {
                    throw new ArgumentOutOfRangeException(nameof(prefix));
                }
                if (prefix.TrimEnd().EndsWith("()", StringComparison.Ordinal))
                {
                    return string.Format("{0}={1}", prefix, name);
                }
                return string.Format("@{0}={1}", prefix, name);
            }
            throw new NotImplementedException();
        }
        /// <summary>
        /// Every step join becomes //, so each later step is written as a descendant of the one
        /// before.
        /// </summary>
        public virtual string JoinStep(string left, string right)
        {
            return left + "//" + right;
        }
        /// <summary>
        /// The condition is placed in brackets after the node; reverseStep does not change the
        /// output.
        /// </summary>
        public virtual string Predicate(string node, string condition, bool reverseStep)
        {
            return string.Format("{0}[{1}]", node, condition);
        }
        public virtual string Variable(string prefix, string name)
        {
            throw new NotImplementedException();
        }
        public virtual string Function(string prefix, string name, IList<string> args)
        {
            throw new NotImplementedException();
        }
        protected string Escape(string value)
        {
            // A null or empty value becomes null, which string.Format in String prints as nothing,
            // giving ''.
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            // A single quote becomes "&apos;" so that it cannot end the quoted literal.
            // XPathWidgetDefinitionBuilder.String turns it back.
            return value.Replace("'", "&apos;");
        }
        protected string EscapeClassName(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            // A $ in a class name becomes .., so Outer$Inner becomes Outer..Inner.
            return value.Replace("$", "..");
        }
    }
}
