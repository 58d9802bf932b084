/*
 * Base of every Frank request, holding the URL prefix it is posted to and the type used to parse
 * its reply.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization.Json;

namespace Dalrilor.Automation.Calabash
{
    /// <summary>
    /// Represents a Frank request.
    /// </summary>
    internal class FranklyRequest
    {
        public FranklyRequest()
        {
            // StandardResponse unless a derived request names another type.
            this.ResponseType = typeof(StandardResponse);
        }

        /// <summary>
        /// Kept out of the JSON because it selects the path the request is posted to.
        /// </summary>
        [JsonIgnore]
        public string UrlPrefix
        {
            get;
            set;
        }

        internal Type ResponseType
        {
            get;
            set;
        }

        /// <summary>
        /// Serializes the runtime type, so properties of derived requests are included; the
        /// internal ResponseType is not written out.
        /// </summary>
        public virtual string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
