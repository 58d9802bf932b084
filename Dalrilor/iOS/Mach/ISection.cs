using System;
using Dalrilor.Common.IO;

namespace Dalrilor.iOS.Mach
{
    /// <summary>
    /// Flags packs a type in the low byte and attributes in the upper 24 bits, so mask with
    /// SECTION_TYPE before comparing types.
    /// </summary>
    public interface ISection
    {
        /// <summary>
        /// Gets the memory address of this section.
        /// </summary>
        ulong Address { get; }

        /// <summary>
        /// Gets this file offset of this section.
        /// </summary>
        ulong Offset { get; }

        /// <summary>
        /// Gets the section name.
        /// </summary>
        string SectionName { get; }

        /// <summary>
        /// Gets the segment name.
        /// </summary>
        string SegmentName { get; }

        /// <summary>
        /// Gets the section type and the section attributes.
        /// </summary>
        SectionFlags Flags { get; }
    }
}
