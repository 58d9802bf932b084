using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Dalrilor.iOS.Mach
{
    /// <summary>
    /// One Mach-O image: a thin executable or library, or one slice of a fat file.
    /// </summary>
    public class MachObject
    {
        /// <summary>
        /// The mask that removes the capability bits from a processor subtype.
        /// </summary>
        private const uint CpuSubTypeMask = 0x00ffffff;

        private readonly Stream stream;
        private readonly long offset;
        private bool bigEndian;
        private bool is64Bit;
        private long codeSignaturePosition;
        private long linkeditPosition;
        private readonly Dictionary<SegmentCommand, IList<ISection>> sections = new Dictionary<SegmentCommand, IList<ISection>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="MachObject"/> class.
        /// </summary>
        /// <param name="stream">
        /// A seekable stream that holds the image.
        /// </param>
        /// <param name="offset">
        /// The offset of the image in <paramref name="stream"/>; 0 for a thin file.
        /// </param>
        public MachObject(Stream stream, long offset)
        {
            this.stream = stream ?? throw new ArgumentNullException(nameof(stream));
            this.offset = offset;
        }

        /// <summary>
        /// Gets the header of the image; set by <see cref="ReadHeader"/>.
        /// </summary>
        public MachHeader Header { get; private set; }

        /// <summary>
        /// Gets the load command of the code signature, or <c>null</c> if the image is not signed;
        /// set by <see cref="ReadHeader"/>.
        /// </summary>
        public LinkeditDataCommand? CodeSignature { get; private set; }

        /// <summary>
        /// Gets the load commands of the image, in file order; set by <see cref="ReadHeader"/>.
        /// </summary>
        public IList<ICommand> Commands { get; private set; } = new List<ICommand>();

        /// <summary>
        /// Reads the header and the load commands of the image.
        /// </summary>
        public void ReadHeader()
        {
            this.stream.Position = this.offset;
            byte[] magic = this.ReadBytes(4);
            uint littleEndianMagic = BitConverter.ToUInt32(magic, 0);

            bool is64Bit;
            switch ((MachMagic)littleEndianMagic)
            {
                case MachMagic.MachHeader:
                case MachMagic.MachHeader64:
                    this.bigEndian = false;
                    is64Bit = (MachMagic)littleEndianMagic == MachMagic.MachHeader64;
                    break;
                case MachMagic.MachHeaderReversed:
                case MachMagic.MachHeader64Reversed:
                    this.bigEndian = true;
                    is64Bit = (MachMagic)littleEndianMagic == MachMagic.MachHeader64Reversed;
                    break;
                default:
                    throw new InvalidDataException("The stream does not contain a Mach-O image.");
            }

            this.Header = new MachHeader()
            {
                Magic = is64Bit ? MachMagic.MachHeader64 : MachMagic.MachHeader,
                CpuType = (CpuType)this.ReadUInt32(),
                CpuSubType = (CpuSubType)(this.ReadUInt32() & CpuSubTypeMask),
                FileType = (MachFileType)this.ReadUInt32(),
                NumberOfCommands = this.ReadUInt32(),
                SizeOfCommands = this.ReadUInt32(),
                Flags = (MachFlags)this.ReadUInt32(),
            };

            if (is64Bit)
            {
                // The 64-bit header has one reserved word more.
                this.ReadUInt32();
            }

            this.is64Bit = is64Bit;
            this.CodeSignature = null;
            this.linkeditPosition = -1;
            this.Commands = new List<ICommand>();
            this.sections.Clear();
            for (uint i = 0; i < this.Header.NumberOfCommands; i++)
            {
                long commandStart = this.stream.Position;
                LoadCommandType commandType = (LoadCommandType)this.ReadUInt32();
                uint commandSize = this.ReadUInt32();

                if (commandSize < 8)
                {
                    throw new InvalidDataException("The Mach-O image has a load command of less than 8 bytes.");
                }

                if ((commandType == LoadCommandType.SEGMENT || commandType == LoadCommandType.SEGMENT_64)
                    && System.Text.Encoding.ASCII.GetString(this.ReadBytes(16)).TrimEnd('\0') == "__LINKEDIT")
                {
                    this.linkeditPosition = commandStart;
                }

                if (commandType == LoadCommandType.CODE_SIGNATURE)
                {
                    this.codeSignaturePosition = commandStart;
                    this.CodeSignature = new LinkeditDataCommand()
                    {
                        CommandType = commandType,
                        CommandSize = commandSize,
                        DataOffset = this.ReadUInt32(),
                        DataSize = this.ReadUInt32(),
                    };
                }

                this.stream.Position = commandStart + 8;
                this.Commands.Add(this.ReadCommand(commandType, commandSize, commandStart));
                this.stream.Position = commandStart + commandSize;
            }
        }

        /// <summary>
        /// Gets the sections of a segment command of this image.
        /// </summary>
        /// <param name="segment">
        /// A segment command from <see cref="Commands"/>.
        /// </param>
        /// <returns>
        /// The sections, in file order.
        /// </returns>
        public IEnumerable<ISection> GetSections(SegmentCommand segment)
        {
            return this.sections.TryGetValue(segment, out IList<ISection> result) ? result : Enumerable.Empty<ISection>();
        }

        /// <summary>
        /// Reads the data a data command points at.
        /// </summary>
        /// <param name="command">
        /// The command whose data to read.
        /// </param>
        /// <returns>
        /// The data.
        /// </returns>
        internal byte[] ReadData(IDataCommand command)
        {
            this.stream.Position = this.offset + (long)command.DataOffset;
            return this.ReadBytes((int)command.DataSize);
        }

        /// <summary>
        /// Replaces the data a data command points at. The data keeps its offset; when it grows,
        /// the command and the <c>__LINKEDIT</c> segment, which ends with it, take the new size,
        /// and when it shrinks it is padded with zeros to the old size. Read the header again
        /// afterwards.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the command.
        /// </typeparam>
        /// <param name="oldCommand">
        /// The command as read.
        /// </param>
        /// <param name="newCommand">
        /// The command that gives the offset of the new data.
        /// </param>
        /// <param name="data">
        /// The new data.
        /// </param>
        internal void ReplaceDataCommandData<T>(T oldCommand, T newCommand, byte[] data)
            where T : IDataCommand
        {
            // Signatures are 16-byte aligned.
            long size = Math.Max((long)oldCommand.DataSize, (data.Length + 15) & ~15);
            byte[] padded = new byte[size];
            Array.Copy(data, padded, data.Length);

            if (size > (long)oldCommand.DataSize)
            {
                if (this.offset != 0)
                {
                    throw new NotSupportedException("The data of a slice of a fat file cannot grow.");
                }

                long growth = size - (long)oldCommand.DataSize;
                this.stream.Position = this.codeSignaturePosition + 12;
                this.WriteUInt32((uint)size);

                if (this.linkeditPosition >= 0)
                {
                    // vmsize and filesize of the segment command; 64-bit fields in LC_SEGMENT_64.
                    int field = this.is64Bit ? 8 : 4;
                    long vmSizePosition = this.linkeditPosition + 24 + field;
                    long fileSizePosition = this.linkeditPosition + 24 + (3 * field);
                    this.stream.Position = fileSizePosition;
                    ulong fileSize = (this.is64Bit ? this.ReadUInt64() : this.ReadUInt32()) + (ulong)growth;
                    this.stream.Position = vmSizePosition;
                    ulong vmSize = this.is64Bit ? this.ReadUInt64() : this.ReadUInt32();
                    vmSize = Math.Max(vmSize, (fileSize + 0x3fff) & ~0x3fffUL);

                    this.stream.Position = vmSizePosition;
                    this.WriteField(vmSize);
                    this.stream.Position = fileSizePosition;
                    this.WriteField(fileSize);
                }
            }

            this.stream.Position = this.offset + (long)newCommand.DataOffset;
            this.stream.Write(padded, 0, padded.Length);

            if (this.offset == 0)
            {
                this.stream.SetLength((long)newCommand.DataOffset + size);
            }
        }

        /// <summary>
        /// Reads the rest of a load command, after its type and size.
        /// </summary>
        private ICommand ReadCommand(LoadCommandType commandType, uint commandSize, long commandStart)
        {
            switch (commandType)
            {
                case LoadCommandType.SEGMENT:
                case LoadCommandType.SEGMENT_64:
                    return this.ReadSegment(commandType, commandSize);

                case LoadCommandType.ID_DYLIB:
                case LoadCommandType.LOAD_DYLIB:
                case LoadCommandType.LOAD_WEAK_DYLIB:
                case LoadCommandType.REEXPORT_DYLIB:
                case LoadCommandType.LAZY_LOAD_DYLIB:
                case LoadCommandType.LOAD_UPWARD_DYLIB:
                    var dylib = new DylibCommand()
                    {
                        CommandType = commandType,
                        CommandSize = commandSize,
                        NameOffset = this.ReadUInt32(),
                        Timestamp = this.ReadUInt32(),
                        CurrentVersion = this.ReadUInt32(),
                        CompatibilityVersion = this.ReadUInt32(),
                    };

                    // The name is zero-terminated and padded to the end of the command.
                    this.stream.Position = commandStart + dylib.NameOffset;
                    string name = Encoding.UTF8.GetString(this.ReadBytes((int)(commandSize - Math.Min(dylib.NameOffset, commandSize))));
                    return new DylibCommandExt() { Value = dylib, Name = name.Split('\0')[0] };

                case LoadCommandType.CODE_SIGNATURE:
                case LoadCommandType.SEGMENT_SPLIT_INFO:
                case LoadCommandType.FUNCTION_STARTS:
                case LoadCommandType.DATA_IN_CODE:
                case LoadCommandType.DYLIB_CODE_SIGN_DRS:
                case LoadCommandType.LINKER_OPTIMIZATION_HINT:
                case LoadCommandType.DYLD_EXPORTS_TRIE:
                case LoadCommandType.DYLD_CHAINED_FIXUPS:
                    return new LinkeditDataCommand() { CommandType = commandType, CommandSize = commandSize, DataOffset = this.ReadUInt32(), DataSize = this.ReadUInt32() };

                default:
                    return new LoadCommandHeader() { CommandType = commandType, CommandSize = commandSize };
            }
        }

        /// <summary>
        /// Reads a segment command and its section records; 64-bit ones have 64-bit addresses and
        /// sizes, and one reserved word more per section.
        /// </summary>
        private SegmentCommand ReadSegment(LoadCommandType commandType, uint commandSize)
        {
            bool is64Bit = commandType == LoadCommandType.SEGMENT_64;
            var segment = new SegmentCommand()
            {
                CommandType = commandType,
                CommandSize = commandSize,
                SegmentName = this.ReadName(),
                VmAddress = this.ReadWord(is64Bit),
                VmSize = this.ReadWord(is64Bit),
                DataOffset = this.ReadWord(is64Bit),
                DataSize = this.ReadWord(is64Bit),
                MaxProtection = (VmProtection)this.ReadUInt32(),
                InitialProtection = (VmProtection)this.ReadUInt32(),
                NumberOfSections = this.ReadUInt32(),
                Flags = this.ReadUInt32(),
            };

            var sections = new List<ISection>();
            for (uint i = 0; i < segment.NumberOfSections; i++)
            {
                var section = new Section()
                {
                    SectionName = this.ReadName(),
                    SegmentName = this.ReadName(),
                    Address = this.ReadWord(is64Bit),
                    Size = this.ReadWord(is64Bit),
                    Offset = this.ReadUInt32(),
                };

                // Alignment, relocation offset and count.
                this.ReadBytes(12);
                section.Flags = (SectionFlags)this.ReadUInt32();
                this.ReadBytes(is64Bit ? 12 : 8);
                sections.Add(section);
            }

            this.sections[segment] = sections;
            return segment;
        }

        private string ReadName()
        {
            return Encoding.ASCII.GetString(this.ReadBytes(16)).Split('\0')[0];
        }

        private ulong ReadWord(bool is64Bit)
        {
            return is64Bit ? this.ReadUInt64() : this.ReadUInt32();
        }

        private void WriteField(ulong value)
        {
            if (this.is64Bit)
            {
                this.WriteUInt32(this.bigEndian ? (uint)(value >> 32) : (uint)value);
                this.WriteUInt32(this.bigEndian ? (uint)value : (uint)(value >> 32));
            }
            else
            {
                this.WriteUInt32((uint)value);
            }
        }

        private void WriteUInt32(uint value)
        {
            byte[] data = BitConverter.GetBytes(value);

            if (this.bigEndian)
            {
                Array.Reverse(data);
            }

            this.stream.Write(data, 0, 4);
        }

        private ulong ReadUInt64()
        {
            ulong first = this.ReadUInt32();
            ulong second = this.ReadUInt32();
            return this.bigEndian ? (first << 32) | second : (second << 32) | first;
        }

        private uint ReadUInt32()
        {
            byte[] data = this.ReadBytes(4);

            if (this.bigEndian)
            {
                Array.Reverse(data);
            }

            return BitConverter.ToUInt32(data, 0);
        }

        private byte[] ReadBytes(int count)
        {
            byte[] data = new byte[count];
            int read = 0;

            while (read < count)
            {
                int n = this.stream.Read(data, read, count - read);
                if (n == 0)
                {
                    throw new EndOfStreamException("The Mach-O image ends early.");
                }

                read += n;
            }

            return data;
        }
    }
}
