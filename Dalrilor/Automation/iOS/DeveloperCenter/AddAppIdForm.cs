using NScrape;
using System;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    /// <summary>
    /// Creates an App ID.
    /// </summary>
    internal class AddAppIdForm : AppleHtmlForm<AddAppIdResponse>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AddAppIdForm"/> class.
        /// </summary>
        /// <param name="webClient">
        /// The web client to use to submit this form.
        /// </param>
        /// <param name="url">
        /// The URL to submit the form to.
        /// </param>
        public AddAppIdForm(IWebClient webClient, Uri url)
            : base(webClient, url)
        {
            this.AddInput("appIdName", string.Empty);
            this.AddInput("appIdentifierString", string.Empty);
            this.AddInput("type", string.Empty);
            this.AddInput("wildcardIdentifier", string.Empty);
            this.ContentType = "application/x-www-form-urlencoded";
        }

        /// <summary>
        /// Gets or sets the name of the App ID.
        /// </summary>
        public string AppIdName
        {
            get { return this.GetInputControlByName("appIdName").Value; }
            set { this.GetInputControlByName("appIdName").Value = value; }
        }

        /// <summary>
        /// Gets or sets the bundle identifier, "*" for a wildcard App ID.
        /// </summary>
        public string AppIdentifierString
        {
            get { return this.GetInputControlByName("appIdentifierString").Value; }
            set { this.GetInputControlByName("appIdentifierString").Value = value; }
        }

        /// <summary>
        /// Gets or sets the kind of App ID, "explicit" or "wildcard".
        /// </summary>
        public string Type
        {
            get { return this.GetInputControlByName("type").Value; }
            set { this.GetInputControlByName("type").Value = value; }
        }

        /// <summary>
        /// Gets or sets the wildcard identifier.
        /// </summary>
        public string WildcardIdentifier
        {
            get { return this.GetInputControlByName("wildcardIdentifier").Value; }
            set { this.GetInputControlByName("wildcardIdentifier").Value = value; }
        }
    }
}
