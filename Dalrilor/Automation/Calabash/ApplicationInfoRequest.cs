/*
 * Configures a request with the qmapplicationinfo URL prefix whose reply is to be read as an
 * ApplicationInfoResponse.
 */
namespace Dalrilor.Automation.Calabash
{
    internal class ApplicationInfoRequest : FranklyRequest
    {
        public ApplicationInfoRequest() : base()
        {
            this.UrlPrefix = "qmapplicationinfo";
            this.ResponseType = typeof(ApplicationInfoResponse);
        }
    }
}
