/*
 * Maps the process, system and coalition attribute enums to their camelCase key strings in three
 * static lookup tables. The type initializer builds each table once, and callers read it by enum
 * key. Some keys carry a double-underscore prefix, such as "__arch" and "__vmSwapUsage", so the
 * strings can't be derived from the enum names by changing case alone. Nothing here maps in the
 * other direction; finding the enum for a string means scanning the values.
 */
using System.Collections.Generic;

namespace Dalrilor.iOS.Instruments.Tracing
{
    /// <summary>
    /// Being internal, these tables can only be reached from the same assembly. Being static, they
    /// hold no per-instance state, and every caller shares the same dictionary objects.
    /// </summary>
    internal static class AttributeNames
    {
        /// <summary>
        /// Every ProcessAttribute that ActivityLogClient.CaptureTrace puts in
        /// ProcessAttributeIndices, from CpuUsage through Shared, has an entry here. CaptureTrace
        /// itself reports attributes through the enum's ToString, which gives "CpuUsage" rather
        /// than the "cpuUsage" stored here, so the two spellings must not be mixed when matching
        /// keys. The collection initializer calls Add for each pair, so a repeated enum key would
        /// throw during type initialization and leave the whole class unusable. A member left out
        /// makes the indexer throw KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<ProcessAttribute, string> Process = new Dictionary<ProcessAttribute, string>()
        {
            { ProcessAttribute.MsgRecv, "msgRecv" },
            { ProcessAttribute.Pjobc, "pjobc" },
            { ProcessAttribute.StartAbsTime, "startAbsTime" },
            { ProcessAttribute.PowerScore, "powerScore" },
            { ProcessAttribute.DiskBytesWritten, "diskBytesWritten" },
            { ProcessAttribute.WqState, "wqState" },
            { ProcessAttribute.Ppid, "ppid" },
            { ProcessAttribute.Svuid, "svuid" },
            { ProcessAttribute.Sandbox, "__sandbox" },
            { ProcessAttribute.Priority, "priority" },
            { ProcessAttribute.MemPurgeable, "memPurgeable" },
            { ProcessAttribute.ThreadsUser, "threadsUser" },
            { ProcessAttribute.Nice, "nice" },
            { ProcessAttribute.Nfiles, "nfiles" },
            { ProcessAttribute.IntWakeups, "intWakeups" },
            { ProcessAttribute.ProcFlags, "procFlags" },
            { ProcessAttribute.ResponsibleUniqueID, "responsibleUniqueID" },
            { ProcessAttribute.Pgid, "pgid" },
            { ProcessAttribute.MemRPrvt, "memRPrvt" },
            { ProcessAttribute.ProcXstatus, "procXstatus" },
            { ProcessAttribute.Tpgid, "tpgid" },
            { ProcessAttribute.ProcStatus, "procStatus" },
            { ProcessAttribute.MemResidentSize, "memResidentSize" },
            { ProcessAttribute.SysCallsUnix, "sysCallsUnix" },
            { ProcessAttribute.Ruid, "ruid" },
            { ProcessAttribute.Svgid, "svgid" },
            { ProcessAttribute.LatencyQosTier, "latencyQosTier" },
            { ProcessAttribute.MemRShrd, "memRShrd" },
            { ProcessAttribute.WqRunThreads, "wqRunThreads" },
            { ProcessAttribute.ParentUniqueID, "parentUniqueID" },
            { ProcessAttribute.CpuUsage, "cpuUsage" },
            { ProcessAttribute.VmPageIns, "vmPageIns" },
            { ProcessAttribute.Rgid, "rgid" },
            { ProcessAttribute.WiredSize, "wiredSize" },
            { ProcessAttribute.TimerWakeBin2, "timerWakeBin2" },
            { ProcessAttribute.Restricted, "__restricted" },
            { ProcessAttribute.Name, "name" },
            { ProcessAttribute.CpuTotalSystem, "cpuTotalSystem" },
            { ProcessAttribute.SuddenTerm, "__suddenTerm" },
            { ProcessAttribute.TotalEnergyScore, "totalEnergyScore" },
            { ProcessAttribute.AvgPowerScore, "avgPowerScore" },
            { ProcessAttribute.MemAnon, "memAnon" },
            { ProcessAttribute.PlatIdleWakeups, "platIdleWakeups" },
            { ProcessAttribute.Pid, "pid" },
            { ProcessAttribute.CowFaults, "cowFaults" },
            { ProcessAttribute.Policy, "policy" },
            { ProcessAttribute.Comm, "comm" },
            { ProcessAttribute.CtxSwitch, "ctxSwitch" },
            { ProcessAttribute.NumRunning, "numRunning" },
            { ProcessAttribute.WqNumThreads, "wqNumThreads" },
            { ProcessAttribute.MemAnonPeak, "memAnonPeak" },
            { ProcessAttribute.MemCompressed, "memCompressed" },
            { ProcessAttribute.MachPortCount, "machPortCount" },
            { ProcessAttribute.Faults, "faults" },
            { ProcessAttribute.Uid, "uid" },
            { ProcessAttribute.PhysFootprint, "physFootprint" },
            { ProcessAttribute.MemVirtualSize, "memVirtualSize" },
            { ProcessAttribute.Arch, "__arch" },
            { ProcessAttribute.ThroughputQosTier, "throughputQosTier" },
            { ProcessAttribute.WqBlockedThreads, "wqBlockedThreads" },
            { ProcessAttribute.Gid, "gid" },
            { ProcessAttribute.ProcAge, "procAge" },
            { ProcessAttribute.Tdev, "tdev" },
            { ProcessAttribute.CoalitionID, "coalitionID" },
            { ProcessAttribute.AppSleep, "appSleep" },
            { ProcessAttribute.ResponsiblePID, "responsiblePID" },
            { ProcessAttribute.MsgSent, "msgSent" },
            { ProcessAttribute.ThreadCount, "threadCount" },
            { ProcessAttribute.CpuTotalUser, "cpuTotalUser" },
            { ProcessAttribute.SysCallsMach, "sysCallsMach" },
            { ProcessAttribute.UniqueID, "uniqueID" },
            { ProcessAttribute.ThreadsSystem, "threadsSystem" },
            { ProcessAttribute.TimerWakeBin1, "timerWakeBin1" },
            { ProcessAttribute.DiskBytesRead, "diskBytesRead" },
            { ProcessAttribute.Private, "private" },
            { ProcessAttribute.VPrivate, "vPrivate" },
            { ProcessAttribute.Shared, "shared" },
            { ProcessAttribute.TotalMicroSeconds, "totalMicroSeconds" },
            { ProcessAttribute.TotalSeconds, "totalSeconds" },
        };

        /// <summary>
        /// Covers the four network attributes that CaptureTrace indexes, stored here as
        /// "netBytesIn", "netBytesOut", "netPacketsIn" and "netPacketsOut", while CaptureTrace
        /// writes "NetBytesIn" and the like into SystemAttributes. Several strings here, such as
        /// "vmPageIns", "diskBytesRead", "diskBytesWritten" and "threadCount", also appear in the
        /// Process table. A key string alone therefore doesn't say which table it came from, so the
        /// attribute kind must pick the table.
        /// </summary>
        public static readonly Dictionary<SystemAttribute, string> System = new Dictionary<SystemAttribute, string>()
        {
            { SystemAttribute.VmSwapOuts, "vmSwapOuts" },
            { SystemAttribute.VmPageIns, "vmPageIns" },
            { SystemAttribute.VmIntPageCount, "vmIntPageCount" },
            { SystemAttribute.VmPurges, "vmPurges" },
            { SystemAttribute.VmPurgeableCount, "vmPurgeableCount" },
            { SystemAttribute.DiskWriteOps, "diskWriteOps" },
            { SystemAttribute.VmActiveCount, "vmActiveCount" },
            { SystemAttribute.NetPacketsOut, "netPacketsOut" },
            { SystemAttribute.VmDecompressions, "vmDecompressions" },
            { SystemAttribute.DiskReadOps, "diskReadOps" },
            { SystemAttribute.VmFreeCount, "vmFreeCount" },
            { SystemAttribute.VmTotalUncompPagesInComp, "vmTotalUncompPagesInComp" },
            { SystemAttribute.VmWireCount, "vmWireCount" },
            { SystemAttribute.VmSpeculativeCount, "vmSpeculativeCount" },
            { SystemAttribute.PhysMemSize, "physMemSize" },
            { SystemAttribute.VmSwapIns, "vmSwapIns" },
            { SystemAttribute.VmLookups, "vmLookups" },
            { SystemAttribute.DiskBytesRead, "diskBytesRead" },
            { SystemAttribute.VmFaults, "vmFaults" },
            { SystemAttribute.VmPageOuts, "vmPageOuts" },
            { SystemAttribute.VmUsedCount, "vmUsedCount" },
            { SystemAttribute.VmSize, "vmSize" },
            { SystemAttribute.VmCowFaults, "vmCowFaults" },
            { SystemAttribute.VmCompressions, "vmCompressions" },
            { SystemAttribute.VmExtPageCount, "vmExtPageCount" },
            { SystemAttribute.VmReactivations, "vmReactivations" },
            { SystemAttribute.ThreadCount, "threadCount" },
            { SystemAttribute.VmCompressorPageCount, "vmCompressorPageCount" },
            { SystemAttribute.DiskBytesWritten, "diskBytesWritten" },
            { SystemAttribute.VmHits, "vmHits" },
            { SystemAttribute.VmZeroFillCount, "vmZeroFillCount" },
            { SystemAttribute.NetBytesIn, "netBytesIn" },
            { SystemAttribute.NetBytesOut, "netBytesOut" },
            { SystemAttribute.VmInactiveCount, "vmInactiveCount" },
            { SystemAttribute.NetPacketsIn, "netPacketsIn" },
            { SystemAttribute.VmThrottledCount, "vmThrottledCount" },
            { SystemAttribute.VmSwapUsage, "__vmSwapUsage" }
        };

        /// <summary>
        /// Coalition keys follow the same pattern. "platIdleWakeups" and "intWakeups" repeat
        /// strings from the Process table, so the table must again be chosen by attribute kind.
        /// Like the other two tables, this dictionary can still be changed through the readonly
        /// field, so an Add or a removal at run time changes what every caller sees.
        /// </summary>
        public static readonly Dictionary<CoalitionAttribute, string> Coalition = new Dictionary<CoalitionAttribute, string>()
        {
            { CoalitionAttribute.Cid, "cid" },
            { CoalitionAttribute.BundleID, "bundleID" },
            { CoalitionAttribute.TimeNonEmpty, "timeNonEmpty" },
            { CoalitionAttribute.TasksExited, "tasksExited" },
            { CoalitionAttribute.PlatIdleWakeups, "platIdleWakeups" },
            { CoalitionAttribute.IntWakeups, "intWakeups" },
            { CoalitionAttribute.BytesRead, "bytesRead" },
            { CoalitionAttribute.BytesWritten, "bytesWritten" },
            { CoalitionAttribute.LaunchdJobName, "launchdJobName" },
            { CoalitionAttribute.TasksStarted, "tasksStarted" },
            { CoalitionAttribute.CpuTime, "cpuTime" }
        };
    }
}
