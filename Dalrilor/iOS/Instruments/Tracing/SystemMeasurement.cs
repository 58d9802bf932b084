/*
 * System-wide sample: per-CPU and overall CPU usage, CPU counts and untyped system values, with
 * the mach time range from Measurement.
 */
namespace Dalrilor.iOS.Instruments.Tracing
{
    using System.Collections.ObjectModel;

    public class SystemMeasurement : Measurement
    {
        public Collection<CPUUsage> PerCPUUsage { get; set; }

        public int CPUCount { get; set; }

        public Collection<object> System { get; set; }

        public int EnabledCPUs { get; set; }

        public CPUUsage SystemCPUUsage { get; set; }
    }

    /// <summary>
    /// Adds the system and process attribute name lists.
    /// </summary>
    public class SystemMeasurementWithAttributes : SystemMeasurement
    {
        public Collection<string> SystemAttributes { get; set; }

        public Collection<string> ProcessesAttributes { get; set; }
    }
}
