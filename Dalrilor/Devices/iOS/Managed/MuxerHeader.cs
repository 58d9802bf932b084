using System;
using System.Runtime.InteropServices;

namespace Dalrilor.Devices.iOS.Managed
{
    /// <summary>
    /// Represents headers that are placed in front of every message.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct MuxerHeader
    {
        /// <summary>
        /// Pack = 1 and four U4 fields make a 16-byte header with no padding.
        /// </summary>
        [MarshalAs(UnmanagedType.U4)]
        public uint Length;

        [MarshalAs(UnmanagedType.U4)]
        public uint Version;

        /// <summary>
        /// The message type is marshalled as a 4-byte unsigned field, whatever the enum's own size.
        /// </summary>
        [MarshalAs(UnmanagedType.U4)]
        public MuxerMessageType Message;

        [MarshalAs(UnmanagedType.U4)]
        public uint Tag;

        /// <summary>
        /// Computed by the marshaller, so it reflects the packed layout above.
        /// </summary>
        public static int Size => Marshal.SizeOf<MuxerHeader>();
    }
}
