using System;
using System.Runtime.InteropServices;

namespace Dalrilor.Common
{
    /// <summary>
    /// Provides extension methods for the <see cref="IntPtr"/> structure.
    /// </summary>
    public static class IntPtrExtensions
    {
        /// <summary>
        /// Increments the memory address of the IntPtr by the specified offset.
        /// </summary>
        /// <param name="ptr">The <see cref="IntPtr"/> structure to incremnt.</param>
        /// <param name="size">The value by which to increment the memory address.</param>
        /// <returns>A new <see cref="IntPtr"/> structure.</returns>
        public static IntPtr Increment(this IntPtr ptr, int size)
        {
            // The address is widened to Int64 before adding. A negative size moves the pointer
            // backwards, and in a 32-bit process a sum outside 32 bits makes new IntPtr throw
            // OverflowException.
            return new IntPtr(ptr.ToInt64() + size);
        }

        /// <summary>
        /// Increments the memory address of the IntPtr by the specified offset.
        /// </summary>
        /// <param name="ptr">The <see cref="IntPtr"/> structure to incremnt.</param>
        /// <typeparam name="T">The offset amount equals to size of T.</typeparam>
        /// <returns>A new <see cref="IntPtr"/> structure.</returns>
        public static IntPtr Increment<T>(this IntPtr ptr)
        {
            // Marshal.SizeOf gives the unmanaged, marshalled size, which can differ from the
            // managed size of T.
            return ptr.Increment(Marshal.SizeOf<T>());
        }

        /// <summary>
        /// Gets a data of type <typeparamref name="T"/> at a given index starting at the
        /// address of the IntPtr.
        /// </summary>
        /// <param name="ptr">The pointer from which to read the data.</param>
        /// <param name="index">The data index.</param>
        /// <typeparam name="T">The type of the data to read.</typeparam>
        /// <returns>The object the pointer held.</returns>
        public static T ElementAt<T>(this IntPtr ptr, int index)
        {
            // This is int arithmetic. Example: an 8-byte T at index 3 gives offset 24.
            int offset = Marshal.SizeOf<T>() * index;
            // PtrToStructure copies the data, so the returned value does not follow later changes
            // to that memory.
            return Marshal.PtrToStructure<T>(ptr.Increment(offset));
        }
    }
}
