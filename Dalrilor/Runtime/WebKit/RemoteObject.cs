/*
 * Carries a single settable ObjectId string and no behavior.
 */
namespace Dalrilor.Runtime.WebKit
{
    public class RemoteObject
    {
        public string ObjectId { get; set; }
    }
}
