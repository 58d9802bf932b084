/*
 * Exposes a Mach-O segment load command, adding name, virtual memory range and protections to the
 * file range.
 */
using System;
using Dalrilor.Common.IO;

namespace Dalrilor.iOS.Mach
{
    public interface ISegmentCommand : IDataCommand
    {
        string SegmentName { get; set; }

        ulong VmAddress { get; set; }

        ulong VmSize { get; set; }

        VmProtection MaxProtection { get; set; }

        VmProtection InitialProtection { get; set; }

        /// <summary>
        /// Number of section records that follow this command within its CommandSize.
        /// </summary>
        uint NumberOfSections { get; set; }

        uint Flags { get; set; }
    }
}
