/*
 * Keys for system-wide memory, disk, network and thread counters, numbered implicitly from zero in
 * declared order, with the kinds mixed rather than grouped.
 */
namespace Dalrilor.iOS.Instruments.Tracing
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
        /// <summary>
        /// Last of thirty-seven members, value thirty-six; inserting a member above it shifts every
        /// later value.
        /// </summary>
        VmSwapUsage
    }
}
