namespace Dalrilor.Runtime.Performance
{
    /// <summary>
    /// Defines a performance metric.
    /// </summary>
    public class PerformanceMetric
    {
        /// <summary>
        /// Gets or sets the units in which the <see cref="Value"/> is measured.
        /// </summary>
        public string Units { get; set; }

        /// <summary>
        /// Gets or sets the name of the performance metric.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public double Value { get; set; }
    }
}
