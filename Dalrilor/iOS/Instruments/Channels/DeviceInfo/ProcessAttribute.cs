/*
 * Process attributes as an enum with implicit values that start at 0 and rise by one in
 * declaration order. The members are not alphabetical, so a member's value follows only its
 * position. Inserting, removing or moving a member shifts the value of every member after it.
 */
namespace Dalrilor.iOS.Instruments.Channels.DeviceInfo
{
    public enum ProcessAttribute
    {
        /// <summary>
        /// MsgRecv is 0 and Pjobc is 1.
        /// </summary>
        MsgRecv,

        Pjobc,

        StartAbsTime,

        PowerScore,

        DiskBytesWritten,

        WqState,

        Ppid,

        Svuid,

        Sandbox,

        Priority,

        MemPurgeable,

        ThreadsUser,

        Nice,

        Nfiles,

        IntWakeups,

        ProcFlags,

        ResponsibleUniqueID,

        Pgid,

        MemRPrvt,

        Private,

        VPrivate,

        ProcXstatus,

        Tpgid,

        ProcStatus,

        MemResidentSize,

        SysCallsUnix,

        Ruid,

        Svgid,

        LatencyQosTier,

        MemRShrd,

        Shared,

        WqRunThreads,

        ParentUniqueID,

        CpuUsage,

        VmPageIns,

        Rgid,

        WiredSize,

        TimerWakeBin2,

        Restricted,

        Name,

        CpuTotalSystem,

        TotalMicroSeconds,

        TotalSeconds,

        SuddenTerm,

        TotalEnergyScore,

        AvgPowerScore,

        MemAnon,

        PlatIdleWakeups,

        Pid,

        CowFaults,

        Policy,

        Comm,

        CtxSwitch,

        NumRunning,

        WqNumThreads,

        MemAnonPeak,

        MemCompressed,

        MachPortCount,

        Faults,

        Uid,

        PhysFootprint,

        MemVirtualSize,

        Arch,

        ThroughputQosTier,

        WqBlockedThreads,

        Gid,

        ProcAge,

        Tdev,

        CoalitionID,

        AppSleep,

        ResponsiblePID,

        MsgSent,

        ThreadCount,

        CpuTotalUser,

        SysCallsMach,

        UniqueID,

        ThreadsSystem,

        TimerWakeBin1,

        /// <summary>
        /// DiskBytesRead, as the last member, holds the highest value.
        /// </summary>
        DiskBytesRead
    }
}
