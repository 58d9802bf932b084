/*
 * Asks for the device orientation under prefix "orientation" and parses the reply as
 * GetOrientationResponse; ToJson is overridden to return an empty string.
 */
using Newtonsoft.Json;

namespace Dalrilor.Automation.Calabash
{
    internal class GetOrientationRequest : FranklyRequest
    {
        public GetOrientationRequest()
        {
            this.ResponseType = typeof(GetOrientationResponse);
            this.UrlPrefix = "orientation";
        }

        public override string ToJson()
        {
            return string.Empty;
        }
    }
}
