/*
 * Holds numeric loads, filled per core from CPULoad strings and system-wide directly from
 * ActivityMeasurement doubles.
 */
namespace Dalrilor.iOS.Instruments.Tracing
{
    public class CPUUsage
    {
        public double CPU_NiceLoad { get; set; }

        public double CPU_SystemLoad { get; set; }

        public double CPU_TotalLoad { get; set; }

        public double CPU_UserLoad { get; set; }
    }
}
