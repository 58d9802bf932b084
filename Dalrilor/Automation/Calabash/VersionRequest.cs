/*
 * Request under prefix "version" whose reply parses as VersionResponse, which holds the Frank
 * version.
 */
namespace Dalrilor.Automation.Calabash
{
    internal class VersionRequest : FranklyRequest
    {
        public VersionRequest()
        {
            this.UrlPrefix = "version";
            this.ResponseType = typeof(VersionResponse);
        }
    }
}
