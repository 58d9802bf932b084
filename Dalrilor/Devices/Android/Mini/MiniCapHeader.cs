using System;
using System.Runtime.InteropServices;

namespace Dalrilor.Devices.Android.Mini
{
    /// <summary>
    /// Describes the quirks of the minicap service.
    /// </summary>
    [Flags]
    internal enum Quirks : byte
    {
        /// <summary>
        /// No quirks are active.
        /// </summary>
        None = 0,

        /// <summary>
        /// The minicap service is using simple screenshot mechanisms. The
        /// virtual display's width and height equal those of the display's current orientation.
        /// </summary>
        Dumb = 1,

        /// <summary>
        /// The virtual display's width and height are swapped when the device's orientation is
        /// <see cref="Orientation.LandscapeDown"/> or <see cref="Orientation.PortraitLeft"/>.
        /// </summary>
        AlwaysUpright = 2,

        Tear = 4
    }

    /// <summary>
    /// One byte in the header, with the four members fixed at 0 to 3.
    /// </summary>
    internal enum Orientation : byte
    {
        LandscapeUp = 0,
        PortraitRight = 1,
        LandscapeDown = 2,
        PortraitLeft = 3
    }

    /// <summary>
    /// With Pack = 1 the struct marshals without padding: 1 + 1 + 5 × 4 + 1 + 1 = 24 bytes.
    /// Changing field order, types or packing changes how header bytes map to fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct MiniCapHeader
    {
        /// <summary>
        /// The currently running minicap version.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public byte Version;

        /// <summary>
        /// The size of this struct.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public byte Size;

        /// <summary>
        /// The currently running minicap process.
        /// </summary>
        [MarshalAs(UnmanagedType.U4)]
        public uint ProcessPid;

        /// <summary>
        /// The real display width, in pixels.
        /// </summary>
        [MarshalAs(UnmanagedType.U4)]
        public uint RealWidth;

        /// <summary>
        /// The real display height, in pixels.
        /// </summary>
        [MarshalAs(UnmanagedType.U4)]
        public uint RealHeight;

        /// <summary>
        /// The virtual display width of minicap.
        /// </summary>
        [MarshalAs(UnmanagedType.U4)]
        public uint VirtualWidth;

        /// <summary>
        /// The virtual display height of minicap.
        /// </summary>
        [MarshalAs(UnmanagedType.U4)]
        public uint VirtualHeight;

        /// <summary>
        /// The display orientation.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public Orientation Orientation;

        /// <summary>
        /// A set of active quirks.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public Quirks Quirks;
    }
}
