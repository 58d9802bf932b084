using System;

namespace Dalrilor.iOS.Instruments.Tracing
{
    /// <summary>
    /// Values are explicit and sparse; casting any integer other than 5, 41 or 43 gives an unnamed
    /// value.
    /// </summary>
    public enum MeasurementType
    {
        // Processes over time, 1-2 per second
        Processes = 5,

        // CPU/GPU Frequency Changes
        // Memory
        // Disk
        // Network
        System = 41,

        // Processes over time, updated on changes
        SystemWithAttributes = 43
    }
}
