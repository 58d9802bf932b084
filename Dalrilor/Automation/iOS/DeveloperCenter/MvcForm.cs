using NScrape;
using NScrape.Forms;
using NScrape.Forms.Xml;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    /// <summary>
    /// Loads an HTML form and rewrites it so that submitting posts to its successurl attribute.
    /// </summary>
    internal class MvcForm : BasicHtmlForm
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MvcForm"/> class.
        /// </summary>
        /// <param name="client">
        /// The web client to use to request this form.
        /// </param>
        public MvcForm(IWebClient client)
            : base(client)
        {
        }

        /// <summary>
        /// Gets the URL the form submits its input to.
        /// </summary>
        public Uri ActionUrlPublic
        {
            get
            {
                return this.ActionUrl;
            }
        }

        /// <summary>
        /// Loads a form from the specified URL, using MVC.NET-style condition processing.
        /// </summary>
        /// <param name="uri">
        /// The URI to load.
        /// </param>
        /// <param name="name">
        /// The name of the input field to provide.
        /// </param>
        public void MvcLoad(Uri uri, string name)
        {
            // The name is sent to the server as a "name" key-value pair.
            base.Load(uri, new KeyValuePair<string, string>("name", name));
            this.PostProcess();
        }

        /// <summary>
        /// Loads a form from the specified URL, using MVC.NET-style condition processing.
        /// </summary>
        /// <param name="uri">
        /// The URI to load.
        /// </param>
        /// <param name="html">
        /// The html to load, for this form.
        /// </param>
        /// <param name="name">
        /// The name of the input field to provide.
        /// </param>
        public void MvcLoad(Uri uri, string html, string name)
        {
            // Same as the overload above, but the form is parsed from the given html.
            base.Load(uri, html, new KeyValuePair<string, string>("name", name));
            this.PostProcess();
        }

        /// <summary>
        /// Must run after Load. It replaces the form's action with successurl and forces POST, so
        /// submitting goes to successurl instead of the original action.
        /// </summary>
        protected void PostProcess()
        {
            string actionUrl = this.Attributes["successurl"];

            this.Attributes["method"] = "POST";
            this.Attributes["action"] = actionUrl;
        }
    }
}
