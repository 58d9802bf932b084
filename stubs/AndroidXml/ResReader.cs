// Stand-in for the AndroidXml library (AndroidXml.Res): a little-endian reader of the chunks of
// Android's compiled resource formats, with only the methods this project calls.
using System.IO;
using System.Text;

namespace AndroidXml.Res
{
    /// <summary>
    /// Reads the chunks of a resources.arsc or binary XML file. Each Read…(header) method takes
    /// the chunk header just read and leaves the stream at the end of that chunk's header.
    /// </summary>
    public class ResReader : BinaryReader
    {
        public ResReader(Stream input)
            : base(input)
        {
        }

        public ResReader(Stream input, Encoding encoding, bool leaveOpen)
            : base(input, encoding, leaveOpen)
        {
        }

        public ResChunk_header ReadResChunk_header()
        {
            return new ResChunk_header
            {
                Type = (ResourceType)this.ReadUInt16(),
                HeaderSize = this.ReadUInt16(),
                Size = this.ReadUInt32(),
            };
        }

        public ResTable_header ReadResTable_header(ResChunk_header header)
        {
            var result = new ResTable_header { Header = header, PackageCount = this.ReadUInt32() };
            this.SkipHeaderRest(header, 12);
            return result;
        }

        public ResStringPool_header ReadResStringPool_header(ResChunk_header header)
        {
            var result = new ResStringPool_header
            {
                Header = header,
                StringCount = this.ReadUInt32(),
                StyleCount = this.ReadUInt32(),
                Flags = (StringPoolFlags)this.ReadUInt32(),
                StringsStart = this.ReadUInt32(),
                StylesStart = this.ReadUInt32(),
            };
            this.SkipHeaderRest(header, 28);
            return result;
        }

        /// <summary>
        /// Reads the rest of a string pool chunk whose header was just read, and leaves the stream
        /// at the end of the chunk.
        /// </summary>
        public ResStringPool ReadResStringPool(ResStringPool_header header)
        {
            byte[] body = this.ReadExactly((int)(header.Header.Size - header.Header.HeaderSize));
            return new ResStringPool(header, body);
        }

        public ResTable_package ReadResTable_package(ResChunk_header header)
        {
            var result = new ResTable_package
            {
                Header = header,
                Id = this.ReadUInt32(),
                Name = Encoding.Unicode.GetString(this.ReadExactly(256)),
                TypeStrings = this.ReadUInt32(),
                LastPublicType = this.ReadUInt32(),
                KeyStrings = this.ReadUInt32(),
                LastPublicKey = this.ReadUInt32(),
            };
            this.SkipHeaderRest(header, 284);
            return result;
        }

        public ResTable_typeSpec ReadResTable_typeSpec(ResChunk_header header)
        {
            var result = new ResTable_typeSpec { Header = header, RawID = this.ReadByte() };
            this.ReadByte();
            this.ReadUInt16();
            result.EntryCount = this.ReadUInt32();
            this.SkipHeaderRest(header, 16);
            return result;
        }

        public ResTable_type ReadResTable_type(ResChunk_header header)
        {
            var result = new ResTable_type { Header = header, RawID = this.ReadByte() };
            this.ReadByte();
            this.ReadUInt16();
            result.EntryCount = this.ReadUInt32();
            result.EntriesStart = this.ReadUInt32();

            uint configSize = this.ReadUInt32();
            byte[] config = new byte[configSize];
            this.ReadExactly((int)configSize - 4).CopyTo(config, 4);
            result.Config = ResTable_config.Parse(config);

            this.SkipHeaderRest(header, 20 + (int)configSize);
            return result;
        }

        public ResTable_entry ReadResTable_entry()
        {
            return new ResTable_entry
            {
                Size = this.ReadUInt16(),
                Flags = (ResTable_entry.EntryFlags)this.ReadUInt16(),
                Key = this.ReadUInt32(),
            };
        }

        public ResTable_map_entry ReadResTable_map_entry()
        {
            return new ResTable_map_entry
            {
                Size = this.ReadUInt16(),
                Flags = (ResTable_entry.EntryFlags)this.ReadUInt16(),
                Key = this.ReadUInt32(),
                Parent = new ResTable_ref { Ident = this.ReadUInt32() },
                Count = this.ReadUInt32(),
            };
        }

        public ResTable_map ReadResTable_map()
        {
            return new ResTable_map
            {
                Name = new ResTable_ref { Ident = this.ReadUInt32() },
                Value = this.ReadRes_value(),
            };
        }

        public Res_value ReadRes_value()
        {
            var result = new Res_value { Size = this.ReadUInt16() };
            this.ReadByte();
            result.DataType = (ValueType)this.ReadByte();
            result.RawData = this.ReadUInt32();
            return result;
        }

        /// <summary>
        /// Reads exactly <paramref name="count"/> bytes, or throws at the end of the stream.
        /// </summary>
        internal byte[] ReadExactly(int count)
        {
            byte[] result = this.ReadBytes(count);
            if (result.Length != count)
            {
                throw new EndOfStreamException();
            }

            return result;
        }

        /// <summary>
        /// Skips what a chunk's header holds beyond the <paramref name="read"/> bytes known here
        /// (newer format versions grow the headers).
        /// </summary>
        internal void SkipHeaderRest(ResChunk_header header, int read)
        {
            if (header.HeaderSize > read)
            {
                this.ReadExactly(header.HeaderSize - read);
            }
        }
    }
}
