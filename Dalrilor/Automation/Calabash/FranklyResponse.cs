using Newtonsoft.Json;
using Dalrilor.Automation.Properties;

namespace Dalrilor.Automation.Calabash
{
    /// <summary>
    /// The results for a particular operation on the Frank server.
    /// </summary>
    internal abstract class FranklyResponse
    {
        /// <summary>
        /// Gets or sets a value that indicates the outcome of the operation.
        /// </summary>
        [JsonProperty(PropertyName = "outcome")]
        public FranklyOutcome Outcome { get; set; }

        /// <summary>
        /// Gets a string representation of the last error that occurred.
        /// </summary>
        public string Details
        {
            // Prefers "details" over "detail" when the reply carries both keys, and returns null
            // only when neither is present.
            get
            {
                if (this.details != null)
                {
                    return this.details;
                }

                if (this.detail != null)
                {
                    return this.detail;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets or sets a string representation of the last error that occurred.
        /// </summary>
        [JsonProperty(PropertyName = "reason")]
        public string Reason { get; set; }

        /// <summary>
        /// Both spellings are mapped so either key fills the error text. Read them through Details,
        /// which applies the precedence.
        /// </summary>
        [JsonProperty(PropertyName = "detail")]
        private string detail;

        [JsonProperty(PropertyName = "details")]
        private string details;

        /// <summary>
        /// Parses a JSON representation of <see cref="FranklyResponse"/>.
        /// </summary>
        /// <param name="value">
        /// A JSON representation of <see cref="FranklyResponse"/>.
        /// </param>
        /// <returns>
        /// A <see cref="FranklyResponse"/>.
        /// </returns>
        public static FranklyResponse FromJson(string value)
        {
            return JsonConvert.DeserializeObject<PlainFranklyResponse>(value);
        }

        /// <summary>
        /// A concrete <see cref="FranklyResponse"/> used when parsing a plain reply.
        /// </summary>
        private sealed class PlainFranklyResponse : FranklyResponse
        {
        }

        /// <summary>
        /// Throws an exception if the server returned an error.
        /// </summary>
        /// <exception cref="FranklyException">An exception occurred.</exception>
        public virtual void ThrowOnError()
        {
            // Only an Error outcome throws; every other outcome returns without any effect.
            if (this.Outcome == FranklyOutcome.Error)
            {
                // Reason and Details go into the message and onto the exception, so callers can
                // branch on them without parsing the message text.
                throw new FranklyException(string.Format(Resources.FranklyRequestFailed, this.Reason, this.Details))
                {
                    Reason = this.Reason,
                    Detail = this.Details,
                };
            }
        }
    }
}
