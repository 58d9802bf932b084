/*
 * Maps the common JSON envelope of Developer Center responses: result code and strings, request
 * metadata, role flags, paging counts and validation messages, each bound by its JsonProperty
 * name. ThrowOnError turns a nonzero result code into a DeveloperCenterException.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    internal class DeveloperCenterJsonResponse
    {
        [JsonProperty("creationTimestamp")]
        public DateTime CreationTimestamp { get; set; }

        /// <summary>
        /// Zero means success, and ThrowOnError treats every other value as a failure.
        /// </summary>
        [JsonProperty("resultCode")]
        public int ResultCode { get; set; }

        [JsonProperty("resultString")]
        public string ResultString { get; set; }

        [JsonProperty("userString")]
        public string UserString { get; set; }

        [JsonProperty("userLocale")]
        public string UserLocale { get; set; }
        
        [JsonProperty("protocolVersion")]
        public string ProtocolVersion { get; set; }

        /// <summary>
        /// Nullable, so a missing requestId stays null. By contrast, a missing responseId
        /// deserializes as Guid.Empty.
        /// </summary>
        [JsonProperty("requestId")]
        public Guid? RequestId { get; set; }

        [JsonProperty("requestUrl")]
        public Uri RequestUrl { get; set; }

        [JsonProperty("responseId")]
        public Guid ResponseId { get; set; }

        [JsonProperty("isAdmin")]
        public bool? IsAdmin { get; set; }

        [JsonProperty("isMember")]
        public bool? IsMember { get; set; }

        [JsonProperty("isAgent")]
        public bool? IsAgent { get; set; }

        /// <summary>
        /// The paging fields are nullable and stay null whenever the JSON omits them.
        /// </summary>
        [JsonProperty("pageNumber")]
        public int? PageNumber { get; set; }

        [JsonProperty("pageSize")]
        public int? PageSize { get; set; }

        [JsonProperty("totalRecords")]
        public int? TotalRecords { get; set; }

        [JsonProperty("httpCode")]
        public int? HttpCode { get; set; }

        [JsonProperty("validationMessages")]
        public IEnumerable<ValidationMessage> ValidationMessages { get; set; }

        /// <summary>
        /// Gets the HTTP response headers.
        /// </summary>
        [JsonProperty("httpResponseHeaders")]
        public Dictionary<string, string> HttpResponseHeaders { get; set; }

        /// <summary>
        /// Returns silently when ResultCode is 0. Otherwise it throws with the HTML-decoded
        /// UserString as both the message and the UserString property; for example,
        /// "&amp;quot;x&amp;quot;" becomes "\"x\"". ResultString is passed through undecoded.
        /// </summary>
        public void ThrowOnError()
        {
            if (this.ResultCode != 0)
            {
                throw new DeveloperCenterException(WebUtility.HtmlDecode(this.UserString))
                {
                    ResultCode = this.ResultCode,
                    ResultString = this.ResultString,
                    UserString = WebUtility.HtmlDecode(this.UserString),
                };
            }
        }
    }
}
