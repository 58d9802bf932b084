using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dalrilor.iOS.Mach
{
    /// <summary>
    /// Visits the Mach-O images of a file, which may be a fat (universal) file with one image
    /// per processor type, or a thin file with one image.
    /// </summary>
    public class MachFatObject
    {
        /// <summary>
        /// The architecture and offset of each slice, in the order of the fat header.
        /// </summary>
        private readonly List<Tuple<CpuArchitecture, long>> slices = new List<Tuple<CpuArchitecture, long>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="MachFatObject"/> class by reading the fat
        /// header of a file.
        /// </summary>
        /// <param name="stream">
        /// A seekable stream that holds a fat file.
        /// </param>
        public MachFatObject(Stream stream)
        {
            if (!IsMachFatObject(stream))
            {
                throw new InvalidDataException("The stream does not contain a fat Mach-O file.");
            }

            // The fat header and its architecture table are big-endian.
            stream.Position = 4;
            uint count = ReadBigEndianUInt32(stream);

            for (uint i = 0; i < count; i++)
            {
                CpuType cpuType = (CpuType)ReadBigEndianUInt32(stream);
                CpuSubType cpuSubType = (CpuSubType)(ReadBigEndianUInt32(stream) & 0x00ffffff);
                long offset = ReadBigEndianUInt32(stream);
                ReadBigEndianUInt32(stream); // size
                ReadBigEndianUInt32(stream); // alignment
                this.slices.Add(Tuple.Create(new CpuArchitecture() { CpuType = cpuType, CpuSubType = cpuSubType }, offset));
            }
        }

        /// <summary>
        /// Gets the architectures of the slices, in the order of the fat header.
        /// </summary>
        public IEnumerable<ICpuArchitecture> Architectures => this.slices.Select(s => s.Item1);

        /// <summary>
        /// Gets a value indicating whether a file is a fat file.
        /// </summary>
        /// <param name="stream">
        /// A seekable stream that holds the file.
        /// </param>
        /// <returns>
        /// <see langword="true"/> if the file starts with the fat magic number.
        /// </returns>
        public static bool IsMachFatObject(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            stream.Position = 0;
            return ReadBigEndianUInt32(stream) == (uint)MachMagic.FatMagic;
        }

        /// <summary>
        /// Calls an action for the first image of a file.
        /// </summary>
        /// <param name="stream">
        /// A seekable stream that holds the file.
        /// </param>
        /// <param name="action">
        /// The action to call with the architecture and the image.
        /// </param>
        public static void ApplyOnFirstMach(Stream stream, Action<ICpuArchitecture, MachObject> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            ApplyOnMachs<object>(stream, (arch, mach) => { action(arch, mach); return null; }, true);
        }

        /// <summary>
        /// Calls a function for each image of a file.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the results.
        /// </typeparam>
        /// <param name="stream">
        /// A seekable stream that holds the file.
        /// </param>
        /// <param name="func">
        /// The function to call with the architecture and the image of each slice.
        /// </param>
        /// <returns>
        /// The results, one per image.
        /// </returns>
        public static IList<T> ApplyOnMachs<T>(Stream stream, Func<ICpuArchitecture, MachObject, T> func)
        {
            return ApplyOnMachs(stream, func, false);
        }

        private static IList<T> ApplyOnMachs<T>(Stream stream, Func<ICpuArchitecture, MachObject, T> func, bool firstOnly)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            if (func == null)
            {
                throw new ArgumentNullException(nameof(func));
            }

            List<T> results = new List<T>();

            if (!IsMachFatObject(stream))
            {
                // A thin file: the architecture comes from the image header.
                MachObject mach = new MachObject(stream, 0);
                mach.ReadHeader();
                results.Add(func(new CpuArchitecture() { CpuType = mach.Header.CpuType, CpuSubType = mach.Header.CpuSubType }, mach));
                return results;
            }

            foreach (var slice in new MachFatObject(stream).slices)
            {
                MachObject mach = new MachObject(stream, slice.Item2);
                results.Add(func(slice.Item1, mach));

                if (firstOnly)
                {
                    break;
                }
            }

            return results;
        }

        private static uint ReadBigEndianUInt32(Stream stream)
        {
            byte[] data = new byte[4];

            if (stream.Read(data, 0, 4) != 4)
            {
                throw new InvalidDataException("The stream does not contain a Mach-O file.");
            }

            return ((uint)data[0] << 24) | ((uint)data[1] << 16) | ((uint)data[2] << 8) | data[3];
        }
    }
}
