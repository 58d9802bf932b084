/*
 * Wraps one XCUI element node of an XML hierarchy, exposes its attributes, filtered children and a
 * suggested XPath, and converts the subtree into WebDriverAgentSourceElement objects. Only nodes
 * whose local name starts with "XCUIElementType" are accepted, and because Children wraps every
 * XML child, a child with any other name makes Children throw. Children are built lazily with this
 * node as Parent and then cached, and a window at x 0 whose first child is a status bar is left
 * out. SuggestedXPath climbs through Parent and uses Parent.Children to work out this node's
 * position.
 */
using Dalrilor.WebDriver.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Dalrilor.WebDriver.Interpreters.Interpreters
{
    internal class WebDriverAgentElement
    {
        private List<WebDriverAgentElement> children = new List<WebDriverAgentElement>();

        private XElement element;

        public WebDriverAgentElement(WebDriverAgentElement parent, XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            if (!element.Name.LocalName.StartsWith("XCUIElementType"))
            {
                throw new ArgumentOutOfRangeException(nameof(element), "The element does not appear to te a XCUI element");
            }

            this.element = element;
            Parent = parent;
        }

        /// <summary>
        /// type is read without a null check and throws when absent, whereas value, name, label and
        /// class return null instead.
        /// </summary>
        public string Type => element.Attribute("type").Value;

        public string Value => element.Attribute("value") == null ? null : element.Attribute("value").Value;

        public string Name => element.Attribute("name") == null ? null : element.Attribute("name").Value;

        public string Label => element.Attribute("label") == null ? null : element.Attribute("label").Value;

        public bool Enabled => bool.Parse(element.Attribute("enabled").Value);

        public bool Visible => bool.Parse(element.Attribute("visible").Value);

        /// <summary>
        /// X and Y go through ParseInt, which gives 0 for a missing attribute and int.MaxValue for
        /// "inf", while Width and Height need a plain integer.
        /// </summary>
        public int X => ParseInt(element.Attribute("x"));

        public int Y => ParseInt(element.Attribute("y"));

        public int Width => int.Parse(element.Attribute("width").Value);

        public int Height => int.Parse(element.Attribute("height").Value);

        public string ClassName => element.Attribute("class") == null ? null : element.Attribute("class").Value;

        public List<WebDriverAgentElement> Children
        {
            get
            {
                // As in the UI Automator wrapper, a node with no XML children re-scans them on
                // every read, and a node with children is built once.
                if (this.children.Count == 0)
                {
                    foreach (var child in this.element.Elements())
                    {
                        var childElement = new WebDriverAgentElement(this, child);

                        // The status-bar test reads the candidate window's own Children, which
                        // builds that window's child list before deciding; it compares the class
                        // attribute, not type.
                        if (childElement.ClassName == "XCUIElementTypeWindow" && childElement.X == 0 && childElement.Children.Count > 0 && childElement.Children[0].ClassName == "XCUIElementTypeStatusBar")
                        {
                            // Ignore the status bar
                        }
                        else
                        {
                            this.children.Add(childElement);
                        }
                    }
                }

                return this.children;
            }
        }

        public string SuggestedXPath
        {
            get
            {
                // name wins over label; a value that is only whitespace is skipped because it is
                // trimmed before the emptiness test, but the untrimmed value is what goes into the
                // path.
                if (!string.IsNullOrEmpty(this.Name?.Trim()))
                {
                    return $"//{this.Type}[@name='{this.Name}']";
                }
                else if (!string.IsNullOrEmpty(this.Label?.Trim()))
                {
                    return $"//{this.Type}[@label='{this.Label}']";
                }
                else
                {
                    string parentXPath = "//";

                    if (this.Parent != null)
                    {
                        // The index is this node's 1-based position among the siblings with
                        // the same Type.
                        int index = this.Parent.Children.TakeWhile((WebDriverAgentElement e) => { return e.element != this.element; }).Where<WebDriverAgentElement>((WebDriverAgentElement e) => { return e.Type == this.Type; }).Count() + 1;
                        // The parent's path is computed recursively, so an unnamed chain gives
                        // paths like
                        // //XCUIElementTypeWindow[@name='Main']/XCUIElementTypeOther[1]/XCUIElementTypeButton[2].
                        parentXPath = this.Parent.SuggestedXPath;
                        return $"{parentXPath}/{ this.Type}[{ index}]";
                    }
                    else
                    {
                        // A root with no name or label falls back to its bare type.
                        return $"//{this.Type}";
                    }
                }
            }
        }

        private WebDriverAgentElement Parent { get; set; }

        public WebDriverAgentSourceElement ToWebDriverAgentSourceElement()
        {
            // ClassName takes the type attribute and NativeClassName the class attribute, and Id
            // and Name both come from name.
            var element = new WebDriverAgentSourceElement
            {
                ClassName = this.Type,
                Rectangle = new System.Drawing.Rectangle
                {
                    X = this.X,
                    Y = this.Y,
                    Width = this.Width,
                    Height = this.Height,
                },
                Visible = this.Visible,
                Id = this.Name,
                Value = this.Value,
                Name = this.Name,
                Enabled = this.Enabled,
                Label = this.Label,
                NativeClassName = this.ClassName,
                SuggestedXPath = this.SuggestedXPath
            };

            var children = new List<WebDriverAgentSourceElement>();

            foreach (var child in this.Children)
            {
                var childElement = child.ToWebDriverAgentSourceElement();
                children.Add(childElement);
            }

            element.Children = children;

            return element;
        }

        private int ParseInt(XAttribute attribute)
        {
            if (attribute == null)
            {
                return 0;
            }

            // The literal "inf" maps to int.MaxValue so that an unbounded coordinate still yields
            // an int.
            if (attribute.Value == "inf")
            {
                return int.MaxValue;
            }

            return int.Parse(attribute.Value);
        }
    }
}
