/*
 * Holds one core's loads as text; the interactive CaptureTrace parses each value into a CPUUsage
 * double.
 */
namespace Dalrilor.iOS.Instruments.Tracing
{
    public class CPULoad
    {
        public string NiceLoad { get; set; }

        public string SystemLoad { get; set; }

        public string TotalLoad { get; set; }

        public string UserLoad { get; set; }
    }
}
