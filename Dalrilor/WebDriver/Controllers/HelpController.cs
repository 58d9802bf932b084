/*
 * Lists the application's API endpoints as "METHOD path" strings, taken from ASP.NET Core's API
 * explorer and served at two routes.
 */
namespace Dalrilor.WebDriver.Controllers
{
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.ApiExplorer;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Keeps this controller out of the description list it returns.
    /// </summary>
    [ApiExplorerSettings(IgnoreApi = true)]
    public class HelpController : Controller
    {
        private readonly IApiDescriptionGroupCollectionProvider descriptionProvider;

        public HelpController(IApiDescriptionGroupCollectionProvider descriptionProvider)
        {
            if (descriptionProvider == null)
            {
                throw new ArgumentNullException(nameof(descriptionProvider));
            }

            this.descriptionProvider = descriptionProvider;
        }

        [Route("wd/hub/help")]
        [Route("wd/hub/dalrilor/help")]
        public IEnumerable<string> Get()
        {
            // Flattens every API description group into one array.
            ApiDescription[] apis = descriptionProvider.ApiDescriptionGroups.Items.SelectMany(i => i.Items).ToArray();
            // For example, "POST wd/hub/session/{sessionId}/element".
            return apis.Select(api => api.HttpMethod + " " + api.RelativePath);
        }
    }
}
