using System;

namespace Dalrilor.Common
{
    /// <summary>
    /// Provides methods for aligning memory buffers.
    /// </summary>
    public static class MemoryAlignment
    {
        /// <summary>
        /// Returns the smallest integral value that is multiplicative of 2^power (starting from 0) and not less than value.
        /// </summary>
        /// <param name="value">The value to be aligned.</param>
        /// <param name="power">The power corresponding to positional bit limit.</param>
        /// <returns>Aligned value type of Int32.</returns>
        /// <exception cref="ArgumentOutOfRangeException">In case power more than <see cref="uint.MaxValue"/>.</exception>
        public static int Align(int value, uint power)
        {
            // The overloads taking uint power all forward to Align(ulong, int), casting power to
            // int.
            if (power > uint.MaxValue)
            {
                throw new ArgumentOutOfRangeException("power");
            }

            return (int)Align((ulong)value, (int)power);
        }

        /// <summary>
        /// Returns the smallest integral value that is multiplicative of 2^power (starting from 0) and not less than value.
        /// </summary>
        /// <param name="value">The value to be aligned.</param>
        /// <param name="power">The power corresponding to positional bit limit.</param>
        /// <returns>Aligned value type of UInt64.</returns>
        /// <exception cref="ArgumentOutOfRangeException">In case power more than <see cref="uint.MaxValue"/>.</exception>
        public static ulong Align(ulong value, uint power)
        {
            if (power > uint.MaxValue)
            {
                throw new ArgumentOutOfRangeException("power");
            }

            return Align(value, (int)power);
        }

        /// <summary>
        /// Returns the smallest integral value that is multiplicative of 2^power (starting from 0) and not less than value.
        /// </summary>
        /// <param name="value">The value to be aligned.</param>
        /// <param name="power">The power corresponding to positional bit limit.</param>
        /// <returns>Aligned value type of UInt32.</returns>
        /// <exception cref="ArgumentOutOfRangeException">In case power more than <see cref="uint.MaxValue"/>.</exception>
        public static uint Align(uint value, uint power)
        {
            if (power > uint.MaxValue)
            {
                throw new ArgumentOutOfRangeException("power");
            }

            return (uint)(Align((ulong)value, (int)power));
        }

        /// <summary>
        /// Returns the smallest integral value that is multiplicative of 2^power (starting from 0) and not less than value.
        /// </summary>
        /// <param name="value">The value to be aligned.</param>
        /// <param name="power">The power corresponding to positional bit limit.</param>
        /// <returns>Aligned value type of UInt64.</returns>
        public static ulong Align(ulong value, int power)
        {
            // This is a uint shift, so C# uses only the low five bits of power: powers 0 to 31
            // give distinct boundaries, and 32 gives boundary 1 again.
            uint boundary = 1u << power;
            // Example: value 13, power 3 → boundary 8, and 13 % 8 = 5, so the result is (1 + 1) *
            // 8 = 16. A value of 16 or 0 is returned unchanged.
            return value % boundary == 0 ? value : ((value / boundary) + 1) * boundary;
        }
    }
}
