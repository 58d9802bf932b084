/*
 * System attributes as an enum with implicit values in declaration order, starting from VmSwapOuts
 * at 0. Disk, network and VM members are interleaved rather than grouped, so each value follows
 * only a member's position, and reordering changes them.
 */
namespace Dalrilor.iOS.Instruments.Channels.DeviceInfo
{
    public enum SystemAttribute
    {
        VmSwapOuts,

        VmPageIns,

        VmIntPageCount,

        VmPurges,

        VmPurgeableCount,

        DiskWriteOps,

        VmActiveCount,

        NetPacketsOut,

        VmDecompressions,

        DiskReadOps,

        VmFreeCount,

        VmTotalUncompPagesInComp,

        VmWireCount,

        VmSpeculativeCount,

        PhysMemSize,

        VmSwapIns,

        VmLookups,

        DiskBytesRead,

        VmFaults,

        VmPageOuts,

        VmUsedCount,

        VmSize,

        VmCowFaults,

        VmCompressions,

        VmExtPageCount,

        VmReactivations,

        ThreadCount,

        VmCompressorPageCount,

        DiskBytesWritten,

        VmHits,

        VmZeroFillCount,

        NetBytesIn,

        NetBytesOut,

        VmInactiveCount,

        NetPacketsIn,

        VmThrottledCount,

        VmSwapUsage,
    };
}
