/*
 * Process sample: per-process value lists keyed by string, plus integer IDs of dead processes.
 */
namespace Dalrilor.iOS.Instruments.Tracing
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    public class ProcessMeasurement : Measurement
    {
        public Dictionary<string, Collection<object>> Processes { get; set; }

        public Collection<int> DeadProcesses { get; set; }
    }
}
