using System;

namespace Dalrilor.iOS.Instruments.Archives
{
    /// <summary>
    /// Stores the current Mach-time, and information on how to convert the Mach-time into seconds.
    /// </summary>
    public class MachTime
    {
        /// <summary>
        /// Gets or sets the current mach time.
        /// </summary>
        public long Current { get; set; }

        /// <summary>
        /// Gets or sets the numerator value of the fraction that is used to multiple the timebase by to get seconds.
        /// </summary>
        public int Numerator { get; set; }

        /// <summary>
        /// Gets or sets the denumerator value of the fraction that is used to multiple the timebase by to get seconds.
        /// </summary>
        public int Denumerator { get; set; }

        /// <summary>
        /// Gets or sets an unknown value.
        /// </summary>
        public long Unknown { get; set; }

        /// <summary>
        /// Gets or sets the number of seconds since the UNIX epoch.
        /// </summary>
        public double UnixTimeSeconds { get; set; }

        /// <summary>
        /// Gets or sets the timezone of the iDevice.
        /// </summary>
        public string TimeZone { get; set; }

        /// <summary>
        /// Converts the specified timebase values to a time span.
        /// </summary>
        /// <param name="start">The start time value.</param>
        /// <param name="end">The end value.</param>
        /// <returns>The elapsed time.</returns>
        public TimeSpan ToTimeSpan(long start, long end)
        {
            // Equal values return zero directly, without using Numerator or Denumerator, so a zero
            // Denumerator is not hit in that case.
            if (start == end)
            {
                return TimeSpan.Zero;
            }

            // Dividing by 100 before scaling turns the timebase units into 100 ns ticks. For
            // example, 1,000,000 units with a 125/3 ratio gives 10,000 * 125 / 3 = 416,666 ticks,
            // about 41.7 ms; the integer division drops any remainder below 100 units.
            return new TimeSpan(((end - start) / 100) * this.Numerator / this.Denumerator);
        }

        /// <summary>
        /// Converts the current machine time to system time.
        /// </summary>
        /// <returns>A <see cref="DateTimeOffset"/> instance which represents the current machine time.</returns>
        public DateTimeOffset ToDateTimeOffset()
        {
            // Zero is taken to mean that the device time was never set.
            if (this.UnixTimeSeconds == 0)
            {
                throw new InvalidOperationException($"{nameof(ToDateTimeOffset)} cannot be called when {nameof(this.UnixTimeSeconds)} is 0.");
            }

            // Fractions of a millisecond are truncated; for example, 1.0015 s becomes 1001 ms.
            return DateTimeOffset.FromUnixTimeMilliseconds((long)(this.UnixTimeSeconds * 1000));
        }
    }
}
