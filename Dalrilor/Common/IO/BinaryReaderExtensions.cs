using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Dalrilor.Common.IO
{
    /// <summary>
    /// Reads marshalled structures from a <see cref="BinaryReader"/>, honouring the byte order
    /// given by the <see cref="EndianAttribute"/> of the structure.
    /// </summary>
    public static class BinaryReaderExtensions
    {
        /// <summary>
        /// Reads a structure in the byte order given by its <see cref="EndianAttribute"/>
        /// (little-endian when it has none).
        /// </summary>
        /// <typeparam name="T">The type of the structure to read.</typeparam>
        /// <param name="reader">The reader to read from.</param>
        /// <returns>The structure.</returns>
        public static T ReadStruct<T>(this BinaryReader reader) where T : struct
        {
            return reader.ReadStruct<T>(false);
        }

        /// <summary>
        /// Reads a structure, optionally in the byte order opposite to the one given by its
        /// <see cref="EndianAttribute"/>.
        /// </summary>
        /// <typeparam name="T">The type of the structure to read.</typeparam>
        /// <param name="reader">The reader to read from.</param>
        /// <param name="reverse"><c>true</c> to read the structure in the opposite byte order.</param>
        /// <returns>The structure.</returns>
        /// <exception cref="EndOfStreamException">The stream ends before the structure does.</exception>
        public static T ReadStruct<T>(this BinaryReader reader, bool reverse) where T : struct
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            int size = Marshal.SizeOf<T>();
            byte[] data = reader.ReadBytes(size);

            if (data.Length < size)
            {
                BinaryReaderEventSource.Instance.ReadStructFailed(typeof(T).FullName, data.Length, size);
                throw new EndOfStreamException();
            }

            var endian = typeof(T).GetCustomAttribute<EndianAttribute>();

            foreach (var field in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                // A field's own attribute overrides the one of the structure.
                var fieldEndian = field.GetCustomAttribute<EndianAttribute>() ?? endian;
                bool littleEndian = (fieldEndian == null || fieldEndian.IsLittleEndian) != reverse;
                Type type = field.FieldType.IsEnum ? Enum.GetUnderlyingType(field.FieldType) : field.FieldType;

                // Byte arrays and single bytes have no byte order.
                if (littleEndian != BitConverter.IsLittleEndian && type.IsPrimitive && type != typeof(byte) && type != typeof(sbyte))
                {
                    Array.Reverse(data, (int)Marshal.OffsetOf<T>(field.Name), Marshal.SizeOf(type));
                }
            }

            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);

            try
            {
                return Marshal.PtrToStructure<T>(handle.AddrOfPinnedObject());
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
