using Dalrilor.iOS.Instruments.Archives;
using Dalrilor.iOS.Instruments.RemoteServer;
using System.Collections.Generic;

namespace Dalrilor.iOS.Instruments.Channels.DeviceInfo
{
    /// <summary>
    /// Contains dictionaries that map the values of the <see cref="SystemAttribute"/>, <see cref="ProcessAttribute"/>
    /// and <see cref="CoalitionAttribute"/> enumerations to the internal key used by the iOS device.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The internal keys were determined by looking at the source code of the <c>CoreInstruments</c> DLL and verifying the
    /// values using the Instruments application.
    /// </para>
    /// </remarks>
    public static class AttributeNames
    {
        /// <summary>
        /// Gets a dictionary that maps the values of the <see cref="ProcessAttribute"/> enumeration
        /// to the internal keys used by the iOS device.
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
        /// Gets a dictionary that maps the values of the <see cref="SystemAttribute"/> enumeration
        /// to the internal keys used by the iOS device.
        /// </summary>
        public static readonly Dictionary<SystemAttribute, string> System = new Dictionary<SystemAttribute, string>()
        {
            { SystemAttribute.VmSwapOuts, @"vmSwapOuts" },
            { SystemAttribute.VmPageIns, @"vmPageIns" },
            { SystemAttribute.VmIntPageCount, @"vmIntPageCount" },
            { SystemAttribute.VmPurges, @"vmPurges" },
            { SystemAttribute.VmPurgeableCount, @"vmPurgeableCount" },
            { SystemAttribute.DiskWriteOps, @"diskWriteOps" },
            { SystemAttribute.VmActiveCount, @"vmActiveCount" },
            { SystemAttribute.NetPacketsOut, @"netPacketsOut" },
            { SystemAttribute.VmDecompressions, @"vmDecompressions" },
            { SystemAttribute.DiskReadOps, @"diskReadOps" },
            { SystemAttribute.VmFreeCount, @"vmFreeCount" },
            { SystemAttribute.VmTotalUncompPagesInComp, @"vmTotalUncompPagesInComp" },
            { SystemAttribute.VmWireCount, @"vmWireCount" },
            { SystemAttribute.VmSpeculativeCount, @"vmSpeculativeCount" },
            { SystemAttribute.PhysMemSize, @"physMemSize" },
            { SystemAttribute.VmSwapIns, @"vmSwapIns" },
            { SystemAttribute.VmLookups, @"vmLookups" },
            { SystemAttribute.DiskBytesRead, @"diskBytesRead" },
            { SystemAttribute.VmFaults, @"vmFaults" },
            { SystemAttribute.VmPageOuts, @"vmPageOuts" },
            { SystemAttribute.VmUsedCount, @"vmUsedCount" },
            { SystemAttribute.VmSize, @"vmSize" },
            { SystemAttribute.VmCowFaults, @"vmCowFaults" },
            { SystemAttribute.VmCompressions, @"vmCompressions" },
            { SystemAttribute.VmExtPageCount, @"vmExtPageCount" },
            { SystemAttribute.VmReactivations, @"vmReactivations" },
            { SystemAttribute.ThreadCount, @"threadCount" },
            { SystemAttribute.VmCompressorPageCount, @"vmCompressorPageCount" },
            { SystemAttribute.DiskBytesWritten, @"diskBytesWritten" },
            { SystemAttribute.VmHits, @"vmHits" },
            { SystemAttribute.VmZeroFillCount, @"vmZeroFillCount" },
            { SystemAttribute.NetBytesIn, @"netBytesIn" },
            { SystemAttribute.NetBytesOut, @"netBytesOut" },
            { SystemAttribute.VmInactiveCount, @"vmInactiveCount" },
            { SystemAttribute.NetPacketsIn, @"netPacketsIn" },
            { SystemAttribute.VmThrottledCount, @"vmThrottledCount" },
            { SystemAttribute.VmSwapUsage, @"__vmSwapUsage" },
        };

        /// <summary>
        /// Gets a dictionary that maps the values of the <see cref="CoalitionAttribute"/> enumeration
        /// to the internal keys used by the iOS device.
        /// </summary>
        public static readonly Dictionary<CoalitionAttribute, string> Coalition = new Dictionary<CoalitionAttribute, string>()
        {
            { CoalitionAttribute.Cid, @"cid" },

            // Identifier of the application in the coalition, e.g. com.apple.AppStore ("com.apple." for apps written by Apple)
            { CoalitionAttribute.BundleID, @"bundleID" },

            // Time spent with at least 1 running process
            { CoalitionAttribute.TimeNonEmpty, @"timeNonEmpty" },

            // Number of processes that have exited in this coalition
            { CoalitionAttribute.TasksExited, @"tasksExited" },

            // Number of brief process wakeups
            { CoalitionAttribute.PlatIdleWakeups, @"platIdleWakeups" },

            // Total number of interrupts woken up by in the coalition
            { CoalitionAttribute.IntWakeups, @"intWakeups" },

            // Total number of bytes read by the coalition
            { CoalitionAttribute.BytesRead, @"bytesRead" },

            // Total number of bytes written by the coalition
            { CoalitionAttribute.BytesWritten, @"bytesWritten" },

            // The launchd job name
            { CoalitionAttribute.LaunchdJobName, @"launchdJobName" },

            // Number of processes that have been started in the coalition so far
            { CoalitionAttribute.TasksStarted, @"tasksStarted" },

            // Time differential to cpuTotalSystem+cpuTotalUser but which also includes exited
            // task times, in microseconds
            { CoalitionAttribute.CpuTime, @"cpuTime" },
        };
    }
}
