/*
 * Sequential 32-bit layout of a Windows UNICODE_STRING; Buffer holds a 32-bit address and the
 * lengths count bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace Dalrilor.Common.Processes
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct UNICODE_STRING_32
    {
        public short Length;
        public short MaximumLength;
        public int Buffer;
    }
}
