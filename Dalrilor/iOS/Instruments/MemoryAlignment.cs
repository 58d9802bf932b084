using System;

namespace Dalrilor.iOS.Instruments
{
    /// <summary>
    /// Helps to align memory.
    /// </summary>
    public static class MemoryAlignment
    {
        /// <summary>
        /// Aligns the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="power">The power.</param>
        public static int Align(int value, uint power)
        {
            // The power must fit an int before narrowing; the shared overload then shifts by it.
            if (power > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(power));
            }

            // The value is widened through ulong, so a negative int becomes a huge ulong before
            // aligning.
            return (int)MemoryAlignment.Align((ulong)value, (int)power);
        }


        /// <summary>
        /// Aligns the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="power">The power.</param>
        public static ulong Align(ulong value, uint power)
        {
            if (power > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(power));
            }

            return MemoryAlignment.Align(value, (int)power);
        }

        /// <summary>
        /// Aligns the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="power">The power.</param>
        public static uint Align(uint value, uint power)
        {
            if (power > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(power));
            }

            return (uint)MemoryAlignment.Align((ulong)value, (int)power);
        }

        /// <summary>
        /// Aligns the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="power">The power.</param>
        public static ulong Align(ulong value, int power)
        {
            // The boundary is a 32-bit uint, so the shift count is taken mod 32; powers 32 and up
            // do not give larger boundaries.
            uint boundary = 1u << power; // the boundary size   
            // Rounds up to the next multiple of 2^power, e.g. value 13 with power 3 gives boundary
            // 8 and result 16, while 16 stays 16.
            if ((value % boundary) == 0)
            { // already multiple of boundary size
                return value;
            }
            else
            { // find next multiple
                // Near the top of the ulong range this multiplication wraps with no error.
                return ((value / boundary) + 1) * boundary;
            }
        }
    }
}
