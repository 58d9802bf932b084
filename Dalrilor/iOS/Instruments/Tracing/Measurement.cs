/*
 * Base for sampled measurements: start and end mach absolute times plus type.
 */
namespace Dalrilor.iOS.Instruments.Tracing
{
    public abstract class Measurement
    {
        public long StartMachAbsTime { get; set; }

        public long EndMachAbsTime { get; set; }

        public MeasurementType Type { get; set; }
    }
}
