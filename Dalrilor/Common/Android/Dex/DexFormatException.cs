using System;

namespace Dalrilor.Common.Android.Dex
{
    /// <summary>
    /// Signals that a dex file is corrupt: its magic, header size, file size or checksum does not
    /// match.
    /// </summary>
    public class DexFormatException : Exception
    {
        public DexFormatException() : base("The dex file is not valid.") { }
        public DexFormatException(string message) : base(message) { }
        public DexFormatException(string message, Exception inner) : base(message, inner) { }
    }
}
