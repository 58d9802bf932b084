// Stand-in for NScrape (not served by NuGet here): an HTML form read from a page, filled in and
// submitted through an IWebClient. Written from the project's callers only, on HtmlAgilityPack.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using HtmlAgilityPack;
using NScrape.Forms.Html;

namespace NScrape.Forms
{
    /// <summary>
    /// A form: its attributes and its controls, sent as the browser would.
    /// </summary>
    public class BasicHtmlForm
    {
        public BasicHtmlForm(IWebClient webClient)
        {
            this.WebClient = webClient ?? throw new ArgumentNullException(nameof(webClient));
        }

        /// <summary>
        /// Gets the attributes of the form element, such as <c>action</c> and <c>method</c>
        /// (names matched without case).
        /// </summary>
        public IDictionary<string, string> Attributes { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Gets the controls, in page order.
        /// </summary>
        public List<HtmlFormControl> Controls { get; } = new List<HtmlFormControl>();

        /// <summary>
        /// Gets the <c>input</c> controls.
        /// </summary>
        public IEnumerable<InputHtmlFormControl> InputControls => this.Controls.OfType<InputHtmlFormControl>();

        /// <summary>
        /// Gets the client that loads and submits the form.
        /// </summary>
        protected IWebClient WebClient { get; }

        /// <summary>
        /// Gets the URL of the page the form was read from.
        /// </summary>
        protected Uri FormUrl { get; private set; }

        /// <summary>
        /// Gets the URL the form is sent to: the action attribute against the page URL, or the
        /// action alone for a form that was not loaded from a page.
        /// </summary>
        protected Uri ActionUrl
        {
            get
            {
                this.Attributes.TryGetValue("action", out string action);
                if (string.IsNullOrEmpty(action))
                {
                    return this.FormUrl;
                }

                return this.FormUrl == null ? new Uri(action) : new Uri(this.FormUrl, action);
            }
        }

        /// <summary>
        /// Requests the page at <paramref name="formUrl"/> and reads the first form that has the
        /// attribute <paramref name="formAttribute"/>.
        /// </summary>
        public void Load(Uri formUrl, KeyValuePair<string, string> formAttribute)
        {
            var response = this.WebClient.SendRequest(formUrl);
            if (!(response is HtmlWebResponse html))
            {
                throw new InvalidOperationException($"{formUrl} did not answer with an HTML page but with a {response.ResponseType} response.", (response as ExceptionWebResponse)?.Exception);
            }

            this.Load(html.ResponseUrl, html.Html, formAttribute);
        }

        /// <summary>
        /// Reads the first form in <paramref name="html"/> that has the attribute
        /// <paramref name="formAttribute"/>; <paramref name="formUrl"/> is the page's URL.
        /// </summary>
        public void Load(Uri formUrl, string html, KeyValuePair<string, string> formAttribute)
        {
            var document = new HtmlDocument();
            document.LoadHtml(html ?? string.Empty);

            var form = document.DocumentNode.Descendants("form").FirstOrDefault(f => f.GetAttributeValue(formAttribute.Key, null) == formAttribute.Value);
            if (form == null)
            {
                throw new InvalidOperationException($"The page {formUrl} has no form with {formAttribute.Key}=\"{formAttribute.Value}\".");
            }

            this.FormUrl = formUrl;
            this.Attributes.Clear();
            foreach (var attribute in form.Attributes)
            {
                this.Attributes[attribute.Name] = HtmlEntity.DeEntitize(attribute.Value);
            }

            this.Controls.Clear();
            foreach (var node in BasicHtmlForm.ControlNodes(form))
            {
                this.Controls.Add(BasicHtmlForm.CreateControl(node));
            }
        }

        /// <summary>
        /// Sets the value of the input with the id <paramref name="id"/>.
        /// </summary>
        public void SetInputControlValueById(string id, string value)
        {
            var control = this.InputControls.FirstOrDefault(c => c.Id == id);
            if (control == null)
            {
                throw new InvalidOperationException($"The form has no input with the id {id}.");
            }

            control.Value = value;
        }

        /// <summary>
        /// Gets the first input named <paramref name="name"/>, or null.
        /// </summary>
        public InputHtmlFormControl GetInputControlByName(string name)
        {
            return this.InputControls.FirstOrDefault(c => c.Name == name);
        }

        /// <summary>
        /// Sends the form to <see cref="ActionUrl"/>: with POST as a body of the form's enctype
        /// (URL-encoded by default), with GET as the query.
        /// </summary>
        public virtual WebResponse Submit()
        {
            string data = this.EncodeFormData();

            this.Attributes.TryGetValue("method", out string method);
            if (string.Equals(method, "post", StringComparison.OrdinalIgnoreCase))
            {
                var request = new PostWebRequest(this.ActionUrl, data);
                if (this.Attributes.TryGetValue("enctype", out string contentType) && !string.IsNullOrEmpty(contentType))
                {
                    request.ContentType = contentType;
                }

                return this.WebClient.SendRequest(request);
            }

            return this.WebClient.SendRequest(new UriBuilder(this.ActionUrl) { Query = data }.Uri);
        }

        /// <summary>
        /// Gives the controls that are sent as URL-encoded <c>name=value</c> pairs.
        /// </summary>
        protected string EncodeFormData()
        {
            return string.Join("&", this.Controls.Where(c => c.IsSubmitted).Select(c => WebUtility.UrlEncode(c.Name) + "=" + WebUtility.UrlEncode(c.Value ?? string.Empty)));
        }

        /// <summary>
        /// Gives the input, select and textarea elements of <paramref name="form"/>. The parser
        /// may close a form before its fields, so the elements after it up to the next form count.
        /// </summary>
        private static IEnumerable<HtmlNode> ControlNodes(HtmlNode form)
        {
            var names = new[] { "input", "select", "textarea" };
            var nodes = form.Descendants().Where(n => names.Contains(n.Name));
            if (form.HasChildNodes)
            {
                return nodes;
            }

            return form.OwnerDocument.DocumentNode.Descendants()
                .SkipWhile(n => n != form)
                .Skip(1)
                .TakeWhile(n => n.Name != "form")
                .Where(n => names.Contains(n.Name));
        }

        private static HtmlFormControl CreateControl(HtmlNode node)
        {
            string name = HtmlEntity.DeEntitize(node.GetAttributeValue("name", null));
            string id = node.GetAttributeValue("id", null);

            switch (node.Name)
            {
                case "textarea":
                    return new HtmlFormControl(name, HtmlEntity.DeEntitize(node.InnerText)) { Id = id };
                case "select":
                    var options = node.Descendants("option").ToList();
                    var selected = options.FirstOrDefault(o => o.Attributes["selected"] != null) ?? options.FirstOrDefault();
                    string value = selected == null ? null : HtmlEntity.DeEntitize(selected.GetAttributeValue("value", null) ?? selected.InnerText);
                    return new HtmlFormControl(name, value) { Id = id };
                default:
                    return new InputHtmlFormControl(name, HtmlEntity.DeEntitize(node.GetAttributeValue("value", null)))
                    {
                        Id = id,
                        Type = node.GetAttributeValue("type", "text"),
                        Checked = node.Attributes["checked"] != null,
                    };
            }
        }
    }
}
