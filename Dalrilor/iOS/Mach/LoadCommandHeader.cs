/*
 * Leading pair of every Mach-O load command, sequential and 4-byte packed so the two 32-bit fields
 * sit in order.
 */
using System.Runtime.InteropServices;
using Dalrilor.Common.IO;

namespace Dalrilor.iOS.Mach
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    struct LoadCommandHeader : ICommand
    {
        [MarshalAs(UnmanagedType.U4)]
        public LoadCommandType CommandType;
        [MarshalAs(UnmanagedType.U4)]
        public uint CommandSize;

        /// <summary>
        /// As a struct, an ICommand reference holds a boxed copy; setting through it leaves the
        /// original value unchanged.
        /// </summary>
        LoadCommandType ICommand.CommandType { get => this.CommandType; set => this.CommandType = value; }

        uint ICommand.CommandSize { get => this.CommandSize; set => this.CommandSize = value; }
    }
}
