/*
 * Declares three HTTP operations for exchanging data with the tested app: a POST and two GETs,
 * built on System.Net.Http types. GetStringAsync takes no cancellation token, while the other two
 * do.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using Dalrilor.Runtime;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dalrilor.Automation.Calabash
{
    /// <summary>
    /// Allows interacting with the tested app.
    /// </summary>
    public interface ICommunication
    {
        System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage> PostAsync(string requestUri, System.Net.Http.HttpContent content, System.Threading.CancellationToken cancellationToken);
        System.Threading.Tasks.Task<string> GetStringAsync(string requestUri);
        System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage> GetAsync(string requestUri, System.Threading.CancellationToken cancellationToken);
    }
}
