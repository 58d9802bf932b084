/*
 * Eleven coalition attributes with implicit values 0 to 10 in declaration order, Cid 0 through
 * CpuTime 10.
 */
namespace Dalrilor.iOS.Instruments.Channels.DeviceInfo
{
    public enum CoalitionAttribute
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
