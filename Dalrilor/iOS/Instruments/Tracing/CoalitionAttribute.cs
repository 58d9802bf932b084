/*
 * Eleven coalition attribute keys with implicit values zero to ten in declared order, Cid first.
 */
namespace Dalrilor.iOS.Instruments.Tracing
{
    internal enum CoalitionAttribute
    {
        Cid,
        BundleID,
        TimeNonEmpty,
        TasksExited,
        PlatIdleWakeups,
        IntWakeups,
        BytesRead,
        BytesWritten,
        LaunchdJobName,
        TasksStarted,
        CpuTime
    }
}
