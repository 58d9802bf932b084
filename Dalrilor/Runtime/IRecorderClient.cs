/*
 * Declares one callback, OnActionRecorded, through which a recorder client receives a
 * RecorderAction.
 */
namespace Dalrilor.Runtime
{
    public interface IRecorderClient
    {
        void OnActionRecorded(RecorderAction action);
    }
}
