/*
 * Declares control message codes, a device info record, a serializable message contract and a
 * timestamped packet header.
 */
using Dalrilor.Common.IO;
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace Dalrilor.Devices.Android.ScrCpy
{
    /// <summary>
    /// Byte values follow declaration order, so INJECT_KEYCODE is 0 and ROTATE_DEVICE is 10.
    /// </summary>
    public enum ControlMessageType : byte
    {
        INJECT_KEYCODE,
        INJECT_TEXT,
        INJECT_TOUCH_EVENT,
        INJECT_SCROLL_EVENT,
        BACK_OR_SCREEN_ON,
        EXPAND_NOTIFICATION_PANEL,
        COLLAPSE_NOTIFICATION_PANEL,
        GET_CLIPBOARD,
        SET_CLIPBOARD,
        SET_SCREEN_POWER_MODE,
        ROTATE_DEVICE,
    }

    public struct DeviceInfo
    {
        /// <summary>
        /// The name is marshalled as a fixed 64-character inline string.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string DeviceName;

        [Endian(false)]
        public ushort Width;

        [Endian(false)]
        public ushort Height;
    }

    public interface IControlMessage
    {
        public ControlMessageType Type { get; set; }

        public byte[] Serialize();
    }

    /// <summary>
    /// Pack = 2 puts the 4-byte length right after the 8-byte timestamp, giving 12 bytes in all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct PacketHeader
    {
        [MarshalAs(UnmanagedType.U8)]
        [Endian(false)]
        public ulong PacketTimeStamp;

        [MarshalAs(UnmanagedType.U4)]
        [Endian(false)]
        public uint PacketLength;
    }
}
