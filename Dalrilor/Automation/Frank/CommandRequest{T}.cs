/*
 * Base constructor runs first, so this leaves ResponseType as CommandResponse<T>.
 */
namespace Dalrilor.Automation.Frank
{
    internal class CommandRequest<T> : CommandRequest
    {
        public CommandRequest()
        {
            this.ResponseType = typeof(CommandResponse<T>);
        }
    }
}
