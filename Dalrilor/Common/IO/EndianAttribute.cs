using System;

namespace Dalrilor.Common.IO
{
    /// <summary>
    /// Tells in which byte order a binary structure (or one field of it) is stored, so that
    /// <see cref="BinaryReaderExtensions.ReadStruct{T}(System.IO.BinaryReader)"/> can convert it to
    /// the byte order of the host.
    /// </summary>
    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class EndianAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EndianAttribute"/> class.
        /// </summary>
        /// <param name="isLittleEndian">
        /// <c>true</c> when the structure is stored little-endian; <c>false</c> when big-endian.
        /// </param>
        public EndianAttribute(bool isLittleEndian)
        {
            this.IsLittleEndian = isLittleEndian;
        }

        /// <summary>
        /// Gets a value indicating whether the structure is stored little-endian.
        /// </summary>
        public bool IsLittleEndian { get; }
    }
}
