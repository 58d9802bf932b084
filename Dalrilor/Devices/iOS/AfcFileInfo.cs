/*
 * Holds the metadata of one AFC file entry: type, link target, size, block and link counts, and
 * birth and modification times.
 */
using System;
using Dalrilor.iOS.Instruments.Managed.Afc;

namespace Dalrilor.Devices.iOS
{
    public class AfcFileInfo
    {
        public DateTime BirthTime { get; set; }

        public AfcFileType FileType { get; set; }

        public string LinkTarget { get; set; }

        public DateTime Modified { get; set; }

        public int NumberOfLinks { get; set; }

        public int Size { get; set; }

        public int Blocks { get; set; }
    }
}
