/*
 * Builds the settings sent to configure system monitoring; SysmonTapChannel.SetConfig sends the
 * NSDictionary produced by Serialize. The two presets share the same process and system attribute
 * lists and a one-second sample interval, and differ only in Ur and Bm. Serialize maps the
 * attributed properties into a dictionary with Mapper and archives it with NSKeyedArchiver.
 * Serialize(Stream) writes that archive as a binary property list. SampleInterval is in
 * nanoseconds, so 1000000000 is one second; as an int it cannot exceed about 2.147 seconds.
 */
namespace Dalrilor.iOS.Instruments.Tracing
{
    using Claunia.PropertyList;
    using Dalrilor.Devices.iOS.Instruments;
    using Dalrilor.Devices.iOS.Webkit;
    using Dalrilor.iOS.Apps;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Dalrilor.iOS.Instruments.Archives;
    using Dalrilor.iOS.Instruments.Channels;
    using Dalrilor.iOS.Instruments.Channels.ApplicationListing;
    using Dalrilor.iOS.Instruments.Channels.DeviceInfo;

    /// <summary>
    /// Represents the configuration object for the DTSysmonTap service. Refer to RemoteInstrumentation.md for more information.
    /// </summary>
    internal class SysmonTapConfig
    {
        // The attributes to read
        private static readonly InstrumentsArray DefaultProcessAttributes = new InstrumentsArray
            {
                "memVirtualSize",
                "cpuUsage",
                "procStatus",
                "appSleep",
                "uid",
                "vmPageIns",
                "memRShrd",
                "ctxSwitch",
                "memCompressed",
                "intWakeups",
                "cpuTotalSystem",
                "responsiblePID",
                "physFootprint",
                "cpuTotalUser",
                "sysCallsUnix",
                "memResidentSize",
                "sysCallsMach",
                "memPurgeable",
                "diskBytesRead",
                "machPortCount",
                "__suddenTerm",
                "__arch",
                "memRPrvt",
                "msgSent",
                "ppid",
                "threadCount",
                "memAnon",
                "diskBytesWritten",
                "pgid",
                "faults",
                "msgRecv",
                "__restricted",
                "pid",
                "__sandbox"
            };

        /// <summary>
        /// Both presets reference this same instance, and likewise the process list, so adding to
        /// either array changes both presets; the presets themselves are single shared instances
        /// with public setters.
        /// </summary>
        private static readonly InstrumentsArray DefaultSystemAttributes = new InstrumentsArray
            {
                "diskWriteOps",
                "diskBytesRead",
                "diskBytesWritten",
                "threadCount",
                "vmCompressorPageCount",
                "vmExtPageCount",
                "vmFreeCount",
                "vmIntPageCount",
                "vmPurgeableCount",
                "netPacketsIn",
                "vmWireCount",
                "netBytesIn",
                "netPacketsOut",
                "diskReadOps",
                "vmUsedCount",
                "__vmSwapUsage",
                "netBytesOut"
            };

        /// <summary>
        /// Gets a <see cref="SysmonTapConfig"/> that specifies the configuration for interactive
        /// application performance monitoring.
        /// </summary>
        public static SysmonTapConfig Interactive { get; } = new SysmonTapConfig
        {
            Ur = 1000,
            ProcAttrs = DefaultProcessAttributes,
            Bm = 0,
            CpuUsage = true,
            SysAttrs = DefaultSystemAttributes,
            SampleInterval = 1000000000
        };

        /// <summary>
        /// Gets a <see cref="SysmonTapConfig"/> that specifies the configuration for non-interactive
        /// application performance monitoring.
        /// </summary>
        public static SysmonTapConfig Default { get; } = new SysmonTapConfig
        {
            ProcAttrs = DefaultProcessAttributes,
            Bm = 1,
            CpuUsage = true,
            SysAttrs = DefaultSystemAttributes,
            SampleInterval = 1000000000
        };

        /// <summary>
        /// Gets or sets the minimum update time interval. If set to a positive value, the minimum update
        /// interval is this many milliseconds. Otherwise, the default mach_wait_until behavior is used.
        /// </summary>
        [MapperProperty("ur", Order = 1)]
        public int? Ur { get; set; }

        /// <summary>
        /// SerializeAsIs is set only on the two attribute lists, not on the scalar properties.
        /// </summary>
        [MapperProperty("procAttrs", Order = 2, SerializeAsIs = true)]
        public InstrumentsArray ProcAttrs { get; set; }

        /// <summary>
        /// Interactive uses 0 and Default uses 1.
        /// </summary>
        [MapperProperty("bm", Order = 3)]
        public int Bm { get; set; }

        /// <summary>
        /// The cpuUsage key name also appears as an entry in DefaultProcessAttributes, which
        /// Serialize handles specially.
        /// </summary>
        [MapperProperty("cpuUsage", Order = 4)]
        public bool CpuUsage { get; set; }

        [MapperProperty("sysAttrs", Order = 5, SerializeAsIs = true)]
        public InstrumentsArray SysAttrs { get; set; }

        /// <summary>
        /// Gets or sets the sample interval, in nanoseconds.
        /// </summary>
        [MapperProperty("sampleInterval", Order = 6)]
        public int SampleInterval { get; set; }

        /// <summary>
        /// Default leaves Ur null while Interactive sets it to 1000.
        /// </summary>
        public NSDictionary Serialize()
        {
            Dictionary<string, object> dictionary = Mapper.ToDictionary(this, isSorted: false);
            // The predicate returns false only for an NSString whose text is cpuUsage and true for
            // every other object; that string occurs both as the cpuUsage key and inside
            // DefaultProcessAttributes.
            Func<NSObject, bool> deduplicateValues = (NSObject o) => !(o is NSString nsString) || !(nsString.ToString() == "cpuUsage");
            return NSKeyedArchiver.FromObject(dictionary, deduplicateValues, NSKeyedArchiveOrder.Default);
        }

        public void Serialize(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            var plist = this.Serialize();

            // Writes a version 00 binary property list with ReuseObjectIds turned off and the two
            // custom equality comparers.
            var writer = new Claunia.PropertyList.BinaryPropertyListWriter(
                stream,
                Claunia.PropertyList.BinaryPropertyListWriter.VERSION_00,
                new AddObjectEqualityComparer(false),
                new GetObjectEqualityComparer())
            {
                ReuseObjectIds = false
            };

            writer.Write(plist);
        }
    }

    /// <summary>
    /// Wraps a DTTapMessage in one settable property; nothing here fills it.
    /// </summary>
    public class SysmonTapMessage
    {
        public DTTapMessage DTTapMessagePlist { get; set; }
    }
}
