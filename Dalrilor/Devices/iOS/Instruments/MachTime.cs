using System;

namespace Dalrilor.Devices.iOS.Instruments
{
    /// <summary>
    /// Represents a time value in Mach units.
    /// </summary>
    public class MachTime
    {
        /// <summary>
        /// Gets or sets a value which is received from the main Mach API via <c>mach_absolute_time</c>.
        /// </summary>
        public long Current { get; set; }

        /// <summary>
        /// Gets or sets a value which is received from the main Mach API via <c>mach_timebase_info</c>.
        /// </summary>
        public int Numerator { get; set; }

        /// <summary>
        /// Gets or sets a value which is received from the main Mach API via <c>mach_timebase_info</c>.
        /// </summary>
        public int Denumerator { get; set; }

        /// <summary>
        /// Gets or sets a value which is received from the main Mach API via <c>mach_timebase_info</c>.
        /// </summary>
        public long Unknown { get; set; }

        /// <summary>
        /// Gets a value which represents Seconds since Jan 1 1970
        /// </summary>
        public double UnixTimeSeconds { get; set; }

        /// <summary>
        /// Converts a mach time to a <see cref="TimeSpan"/>.
        /// </summary>
        /// <param name="start">
        /// The start time, as received from the <see cref="Current"/> property.
        /// </param>
        /// <param name="end">
        /// The end time, as received from the <see cref="Current"/> property;
        /// </param>
        /// <returns>
        /// A <see cref="TimeSpan"/> which represents the time between <paramref name="start"/>
        /// and <paramref name="end"/>.
        /// </returns>
        public TimeSpan ToTimeSpan(long start, long end)
        {
            if (start == end)
            {
                return TimeSpan.Zero;
            }

            // Ticks are (end - start) / 100 scaled by the timebase, e.g. 2400 units with 125/3
            // gives 24 * 125 / 3 = 1000 ticks; dividing first drops remainders.
            return new TimeSpan(((end - start) / 100) * this.Numerator / this.Denumerator);
        }

        /// <summary>
        /// Convert <see cref="UnixTimeSeconds"/> to a <see cref="DateTimeOffset"/>
        /// </summary>
        /// <returns>
        /// A <see cref="DateTimeOffset"/>
        /// </returns>
        public DateTimeOffset ToDateTimeOffset()
        {
            // Zero is treated as an unset value, not as the Unix epoch.
            if (this.UnixTimeSeconds == 0)
            {
                throw new InvalidOperationException("ToDateTimeOffset cannot be called when UnixTimeSeconds is 0.");
            }
            
            // Whole milliseconds only; finer fractions of a second are truncated.
            return DateTimeOffset.FromUnixTimeMilliseconds((long)(this.UnixTimeSeconds * 1000));
        }
    }
}
