// Stand-in for the AndroidXml library (AndroidXml.Res): a typed resource value (Res_value) and the
// references it can hold, with only the members this project reads.
using System;
using System.Drawing;
using System.Globalization;

namespace AndroidXml.Res
{
    /// <summary>
    /// The type of the data in a <see cref="Res_value"/>.
    /// </summary>
    public enum ValueType : byte
    {
        TYPE_NULL = 0x00,
        TYPE_REFERENCE = 0x01,
        TYPE_ATTRIBUTE = 0x02,
        TYPE_STRING = 0x03,
        TYPE_FLOAT = 0x04,
        TYPE_DIMENSION = 0x05,
        TYPE_FRACTION = 0x06,
        TYPE_INT_DEC = 0x10,
        TYPE_INT_HEX = 0x11,
        TYPE_INT_BOOLEAN = 0x12,
        TYPE_INT_COLOR_ARGB8 = 0x1c,
        TYPE_INT_COLOR_RGB8 = 0x1d,
        TYPE_INT_COLOR_ARGB4 = 0x1e,
        TYPE_INT_COLOR_RGB4 = 0x1f,
    }

    /// <summary>
    /// A reference to a resource by its identifier (0xPPTTEEEE); no value for the null reference.
    /// </summary>
    public struct ResTable_ref
    {
        public uint? Ident { get; set; }
    }

    /// <summary>
    /// A reference to a string in a string pool; no value when it refers to no string.
    /// </summary>
    public struct ResStringPool_ref
    {
        public uint? Index { get; set; }
    }

    /// <summary>
    /// A typed value: a type and 32 bits of data whose meaning the type gives.
    /// </summary>
    public struct Res_value
    {
        public ushort Size { get; set; }

        public ValueType DataType { get; set; }

        public uint RawData { get; set; }

        public int IntValue => unchecked((int)this.RawData);

        public float FloatValue => BitConverter.Int32BitsToSingle(this.IntValue);

        public ResTable_ref ReferenceValue => new ResTable_ref { Ident = this.RawData == 0 ? (uint?)null : this.RawData };

        public ResStringPool_ref StringValue => new ResStringPool_ref { Index = this.RawData == uint.MaxValue ? (uint?)null : this.RawData };

        /// <summary>
        /// Gets the colour of a TYPE_INT_COLOR_* value; 4-bit channels are widened to 8 bits and
        /// the RGB forms are opaque.
        /// </summary>
        public Color DrawingColorValue
        {
            get
            {
                uint d = this.RawData;
                switch (this.DataType)
                {
                    case ValueType.TYPE_INT_COLOR_RGB8:
                        return Color.FromArgb(unchecked((int)(d | 0xFF000000)));
                    case ValueType.TYPE_INT_COLOR_ARGB4:
                        return Color.FromArgb(Widen(d >> 12), Widen(d >> 8), Widen(d >> 4), Widen(d));
                    case ValueType.TYPE_INT_COLOR_RGB4:
                        return Color.FromArgb(0xFF, Widen(d >> 8), Widen(d >> 4), Widen(d));
                    default:
                        return Color.FromArgb(this.IntValue);
                }
            }
        }

        /// <summary>
        /// Formats the value the way it is written in a source XML file; string values are looked
        /// up by the caller, as this value does not know the pool.
        /// </summary>
        public override string ToString()
        {
            switch (this.DataType)
            {
                case ValueType.TYPE_NULL:
                    return string.Empty;
                case ValueType.TYPE_REFERENCE:
                    return "@" + this.RawData.ToString("X8", CultureInfo.InvariantCulture);
                case ValueType.TYPE_ATTRIBUTE:
                    return "?" + this.RawData.ToString("X8", CultureInfo.InvariantCulture);
                case ValueType.TYPE_FLOAT:
                    return this.FloatValue.ToString(CultureInfo.InvariantCulture);
                case ValueType.TYPE_DIMENSION:
                    return Complex(this.RawData).ToString(CultureInfo.InvariantCulture) + new[] { "px", "dip", "sp", "pt", "in", "mm" }[Math.Min(this.RawData & 0xF, 5)];
                case ValueType.TYPE_FRACTION:
                    return (Complex(this.RawData) * 100).ToString(CultureInfo.InvariantCulture) + ((this.RawData & 0xF) == 0 ? "%" : "%p");
                case ValueType.TYPE_INT_HEX:
                    return "0x" + this.RawData.ToString("x8", CultureInfo.InvariantCulture);
                case ValueType.TYPE_INT_BOOLEAN:
                    return this.RawData != 0 ? "true" : "false";
                case ValueType.TYPE_INT_COLOR_ARGB8:
                case ValueType.TYPE_INT_COLOR_RGB8:
                case ValueType.TYPE_INT_COLOR_ARGB4:
                case ValueType.TYPE_INT_COLOR_RGB4:
                    return "#" + this.DrawingColorValue.ToArgb().ToString("x8", CultureInfo.InvariantCulture);
                default:
                    return this.IntValue.ToString(CultureInfo.InvariantCulture);
            }
        }

        private static int Widen(uint nibble)
        {
            return (int)(nibble & 0xF) * 0x11;
        }

        /// <summary>
        /// Decodes a complex (dimension or fraction) value: a 24-bit signed mantissa in the top
        /// bits and, in bits 4-5, the position of the binary point.
        /// </summary>
        private static float Complex(uint data)
        {
            int mantissa = unchecked((int)(data & 0xFFFFFF00)) >> 8;
            int radix = (int)((data >> 4) & 0x3);
            return mantissa * new[] { 1f, 1f / (1 << 7), 1f / (1 << 15), 1f / (1 << 23) }[radix];
        }
    }
}
