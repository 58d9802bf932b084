using Newtonsoft.Json;
using System.Net.Http;
using System.Text;

namespace Dalrilor.Vnc.iOS
{
    /// <summary>
    /// HTTP content whose body is a value serialized as JSON.
    /// </summary>
    public class JsonContent : StringContent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="JsonContent"/> class.
        /// </summary>
        /// <param name="value">
        /// The value to serialize into the body.
        /// </param>
        public JsonContent(object value)
            : base(JsonConvert.SerializeObject(value), Encoding.UTF8, "application/json")
        {
        }
    }
}
