using NScrape;
using System;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    internal class TeamListForm : AppleHtmlForm<TeamListPropertyList>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TeamListForm"/> class.
        /// </summary>
        /// <param name="uri">
        /// The URL to load.
        /// </param>
        public TeamListForm(IWebClient client, Uri uri)
            : base(client, uri)
        {
            // The response is parsed as a property list, and no form content type is set for this
            // request.
            this.ExpectedType = WebResponseType.PropertyList;
            this.ContentType = null;
        }
    }
}
