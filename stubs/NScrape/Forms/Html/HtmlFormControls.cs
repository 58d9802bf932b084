// Stand-in for NScrape (not served by NuGet here): the controls of an HTML form. Written from the
// project's callers only.
using System;

namespace NScrape.Forms.Html
{
    /// <summary>
    /// A named field of a form: a <c>textarea</c>, a <c>select</c> or the base of an input.
    /// </summary>
    public class HtmlFormControl
    {
        public HtmlFormControl(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }

        /// <summary>
        /// Gets or sets the name the value is sent under.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the id attribute.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the value sent.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Gets a value indicating whether submitting the form sends this control.
        /// </summary>
        public virtual bool IsSubmitted => !string.IsNullOrEmpty(this.Name);
    }

    /// <summary>
    /// An <c>input</c> element.
    /// </summary>
    public class InputHtmlFormControl : HtmlFormControl
    {
        public InputHtmlFormControl(string name, string value)
            : base(name, value)
        {
        }

        /// <summary>
        /// Gets or sets the type attribute, such as <c>text</c>, <c>hidden</c> or <c>password</c>.
        /// </summary>
        public string Type { get; set; } = "text";

        /// <summary>
        /// Gets or sets a value indicating whether a checkbox or radio button is checked.
        /// </summary>
        public bool Checked { get; set; }

        /// <inheritdoc/>
        /// <remarks>
        /// Buttons and file inputs are not sent, and checkboxes and radio buttons only when checked.
        /// </remarks>
        public override bool IsSubmitted
        {
            get
            {
                switch (this.Type?.ToLowerInvariant())
                {
                    case "submit":
                    case "button":
                    case "reset":
                    case "image":
                    case "file":
                        return false;
                    case "checkbox":
                    case "radio":
                        return this.Checked && base.IsSubmitted;
                    default:
                        return base.IsSubmitted;
                }
            }
        }
    }
}
