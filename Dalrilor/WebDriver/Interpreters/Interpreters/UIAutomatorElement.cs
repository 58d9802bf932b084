/*
 * Wraps one node of a UI hierarchy XML dump whose attributes include class, resource-id, text,
 * content-desc and bounds, and reads those attributes from the XElement each time a property is
 * asked for. Only the child list is cached. Children are built lazily, each with a back-reference
 * to this node as Parent, which SuggestedXPath walks upward. ToWebDriverAgentSourceElement
 * converts the whole subtree recursively into WebDriverAgentSourceElement objects, the same output
 * type the XCUI wrapper produces.
 */
using Dalrilor.WebDriver.Interpreters;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;
using System.Text.RegularExpressions;

namespace Dalrilor.WebDriver.Interpreters.Interpreters
{
    internal class UIAutomatorElement
    {
        /// <summary>
        /// Cache for the Children property, filled on first read.
        /// </summary>
        private List<UIAutomatorElement> children = new List<UIAutomatorElement>();

        private XElement element;

        public UIAutomatorElement(UIAutomatorElement parent, XElement element)
        {
            // A null node is rejected up front because every property dereferences it.
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            // A null parent marks the root, which SuggestedXPath treats as the start of the path.
            Parent = parent;
            this.element = element;
        }

        /// <summary>
        /// class and package are read without a null check, so these throw when the attribute is
        /// absent, whereas Text, ContentDesciption and ResourceId return null instead.
        /// </summary>
        public string ClassName => element.Attribute("class").Value;

        public string Package => element.Attribute("package").Value;

        public string Text => element.Attribute("text") == null ? null : element.Attribute("text").Value;

        public string ContentDesciption => element.Attribute("content-desc") == null ? null : element.Attribute("content-desc").Value;

        public string ResourceId => element.Attribute("resource-id") == null ? null : element.Attribute("resource-id").Value;

        public string Id
        {
            get
            {
                // Returns whatever follows ":id" plus one more character; for "com.app:id/button",
                // IndexOf gives 7, 7 + 4 = 11, and the result is "button".
                if (this.ResourceId != null && this.ResourceId.Contains(":id"))
                {
                    return this.ResourceId.Substring(this.ResourceId.IndexOf(":id") + 4);
                }

                return null;
            }
        }

        /// <summary>
        /// These flags must be present and hold text that bool.Parse accepts, such as "true" or
        /// "false"; otherwise reading them throws.
        /// </summary>
        public bool Checkable => bool.Parse(element.Attribute("checkable").Value);

        public bool Checked => bool.Parse(element.Attribute("checked").Value);

        public bool Clickable => bool.Parse(element.Attribute("clickable").Value);

        public bool Enabled => bool.Parse(element.Attribute("enabled").Value);

        public bool Focusable => bool.Parse(element.Attribute("focusable").Value);

        public bool Focused => bool.Parse(element.Attribute("focused").Value);

        public bool Scrollable => bool.Parse(element.Attribute("scrollable").Value);

        public bool LongClickable => bool.Parse(element.Attribute("long-clickable").Value);

        public bool IsPassword => bool.Parse(element.Attribute("password").Value);

        public bool Selected => bool.Parse(element.Attribute("selected").Value);

        public int Index => int.Parse(element.Attribute("index").Value);

        /// <summary>
        /// Reads the same content-desc attribute as ContentDesciption.
        /// </summary>
        public string ContentDesc => element.Attribute("content-desc") == null ? null : element.Attribute("content-desc").Value;

        public Rectangle Bounds
        {
            get
            {
                // A missing bounds attribute leaves this null, and Regex.Matches then throws
                // ArgumentNullException; a value that does not match throws when index 0 is read.
                var bounds = element.Attribute("bounds") == null ? null : element.Attribute("bounds").Value;

                // Captures the two corner points, for example "[0,10][100,60]" gives groups 0, 10,
                // 100 and 60.
                var regex = @"\[(.*),(.*)\]\[(.*),(.*)\]";
                var m = Regex.Matches(bounds, regex)[0];

                int left = 0;
                int top = 0;
                int right = 0;
                int bottom = 0;

                // Any group that is not an integer stops the parse and raises FormatException.
                if (
                    !int.TryParse(m.Groups[1].Value, out left) ||
                    !int.TryParse(m.Groups[2].Value, out top) ||
                    !int.TryParse(m.Groups[3].Value, out right) ||
                    !int.TryParse(m.Groups[4].Value, out bottom))
                {
                    throw new FormatException("bounds");
                }

                // The dump gives corners rather than a size, so width and height are differences:
                // [0,10][100,60] becomes Rectangle(0, 10, 100, 50).
                return new Rectangle(left, top, right - left, bottom - top);
            }
        }

        public string SuggestedXPath
        {
            get
            {
                // resource-id is preferred over text, and only when both are empty does the path
                // fall back to a position under the parent.
                if (!string.IsNullOrEmpty(this.ResourceId))
                {
                    return $"//{this.ClassName}[@resource-id='{this.ResourceId}']";
                }
                else if (!string.IsNullOrEmpty(this.Text))
                {
                    return $"//{this.ClassName}[@text='{this.Text}']";
                }
                else
                {
                    // A root starts from "/", so its positional path begins with "//".
                    string parentXPath = "/";

                    if (this.Parent != null)
                    {
                        parentXPath = this.Parent.SuggestedXPath;
                    }

                    // The position counts earlier sibling XML nodes whose class attribute equals
                    // this class, plus one, to match XPath's 1-based positions; the second
                    // TextView directly under a root gives //TextView[2].
                    return $"{parentXPath}/{this.ClassName}[{this.element.ElementsBeforeSelf().Count(e => (string)e.Attribute("class") == this.ClassName) + 1}]";
                }
            }
        }

        public List<UIAutomatorElement> Children
        {
            get
            {
                // An empty cache triggers a rebuild, so a node with no XML children re-scans its
                // empty child list on every read, while a node with children is built once and
                // then reused.
                if (this.children.Count == 0)
                {
                    foreach (var child in this.element.Elements())
                    {
                        // Each child gets this node as Parent, which its SuggestedXPath relies on.
                        var childElement = new UIAutomatorElement(this, child);
                        this.children.Add(childElement);
                    }
                }

                return this.children;
            }
        }

        private UIAutomatorElement Parent { get; set; }

        public WebDriverAgentSourceElement ToWebDriverAgentSourceElement()
        {
            // Visible is always true here; Value and ContentDescription both come from
            // content-desc, and Name and Label both come from text. Reading Bounds means a node
            // without a usable bounds attribute makes the conversion throw.
            var element = new WebDriverAgentSourceElement
            {
                ClassName = this.ClassName,
                Rectangle = this.Bounds,
                Visible = true,
                Id = this.ResourceId,
                Value = this.ContentDesciption,
                Name = this.Text,
                Enabled = this.Enabled,
                Label = this.Text,
                NativeClassName = this.ClassName,
                ContentDescription = this.ContentDesciption,
                SuggestedXPath = SuggestedXPath
            };

            var children = new List<WebDriverAgentSourceElement>();

            // Recurses depth-first, so the returned tree mirrors the XML subtree below this node.
            foreach (var child in this.Children)
            {
                var childElement = child.ToWebDriverAgentSourceElement();
                children.Add(childElement);
            }

            element.Children = children;

            return element;
        }
    }
}
