// Stand-in for the AndroidXml library (AndroidXml.Res): the chunk headers of Android's compiled
// resource formats (resources.arsc and binary XML), with only the members this project reads.
using System;

namespace AndroidXml.Res
{
    /// <summary>
    /// The type of a chunk, the first field of every chunk header.
    /// </summary>
    public enum ResourceType : ushort
    {
        RES_NULL_TYPE = 0x0000,
        RES_STRING_POOL_TYPE = 0x0001,
        RES_TABLE_TYPE = 0x0002,
        RES_XML_TYPE = 0x0003,
        RES_XML_START_NAMESPACE_TYPE = 0x0100,
        RES_XML_END_NAMESPACE_TYPE = 0x0101,
        RES_XML_START_ELEMENT_TYPE = 0x0102,
        RES_XML_END_ELEMENT_TYPE = 0x0103,
        RES_XML_CDATA_TYPE = 0x0104,
        RES_XML_RESOURCE_MAP_TYPE = 0x0180,
        RES_TABLE_PACKAGE_TYPE = 0x0200,
        RES_TABLE_TYPE_TYPE = 0x0201,
        RES_TABLE_TYPE_SPEC_TYPE = 0x0202,

        /// <summary>Short name of <see cref="RES_TABLE_TYPE"/>.</summary>
        TABLE = RES_TABLE_TYPE,

        /// <summary>Short name of <see cref="RES_STRING_POOL_TYPE"/>.</summary>
        STRING_POOL = RES_STRING_POOL_TYPE,
    }

    /// <summary>
    /// The header every chunk starts with: its type, the size of its header and its total size.
    /// </summary>
    public class ResChunk_header
    {
        public ResourceType Type { get; set; }

        public ushort HeaderSize { get; set; }

        public uint Size { get; set; }
    }

    /// <summary>
    /// The header of a resource table (RES_TABLE_TYPE) chunk.
    /// </summary>
    public class ResTable_header
    {
        public ResChunk_header Header { get; set; }

        public uint PackageCount { get; set; }
    }

    /// <summary>
    /// Flags of a string pool.
    /// </summary>
    [Flags]
    public enum StringPoolFlags : uint
    {
        None = 0,
        SORTED_FLAG = 1 << 0,
        UTF8Flag = 1 << 8,
    }

    /// <summary>
    /// The header of a string pool (RES_STRING_POOL_TYPE) chunk. The offsets are from the start
    /// of the chunk.
    /// </summary>
    public class ResStringPool_header
    {
        public ResChunk_header Header { get; set; }

        public uint StringCount { get; set; }

        public uint StyleCount { get; set; }

        public StringPoolFlags Flags { get; set; }

        public uint StringsStart { get; set; }

        public uint StylesStart { get; set; }
    }

    /// <summary>
    /// The header of a package (RES_TABLE_PACKAGE_TYPE) chunk.
    /// </summary>
    public class ResTable_package
    {
        public ResChunk_header Header { get; set; }

        public uint Id { get; set; }

        /// <summary>
        /// Gets or sets the package name: the fixed 128-character field, NUL padding included.
        /// </summary>
        public string Name { get; set; }

        public uint TypeStrings { get; set; }

        public uint LastPublicType { get; set; }

        public uint KeyStrings { get; set; }

        public uint LastPublicKey { get; set; }
    }

    /// <summary>
    /// The header of a type-spec (RES_TABLE_TYPE_SPEC_TYPE) chunk.
    /// </summary>
    public class ResTable_typeSpec
    {
        public ResChunk_header Header { get; set; }

        /// <summary>
        /// Gets or sets the type id as stored, 1-based.
        /// </summary>
        public uint RawID { get; set; }

        public uint EntryCount { get; set; }
    }

    /// <summary>
    /// The header of a type (RES_TABLE_TYPE_TYPE) chunk: the entries of one type in one
    /// configuration.
    /// </summary>
    public class ResTable_type
    {
        public ResChunk_header Header { get; set; }

        /// <summary>
        /// Gets or sets the type id as stored, 1-based.
        /// </summary>
        public uint RawID { get; set; }

        public uint EntryCount { get; set; }

        /// <summary>
        /// Gets or sets the offset of the entry data from the start of the chunk.
        /// </summary>
        public uint EntriesStart { get; set; }

        public ResTable_config Config { get; set; }
    }

    /// <summary>
    /// The head of a resource entry in a type chunk.
    /// </summary>
    public class ResTable_entry
    {
        [Flags]
        public enum EntryFlags : ushort
        {
            FLAG_COMPLEX = 0x0001,
            FLAG_PUBLIC = 0x0002,
            FLAG_WEAK = 0x0004,
        }

        public ushort Size { get; set; }

        public EntryFlags Flags { get; set; }

        /// <summary>
        /// Gets or sets the index of the entry's name in the package's key string pool.
        /// </summary>
        public uint Key { get; set; }
    }

    /// <summary>
    /// The head of a complex (map) resource entry: a <see cref="ResTable_entry"/> followed by the
    /// parent and the number of <see cref="ResTable_map"/> items.
    /// </summary>
    public class ResTable_map_entry : ResTable_entry
    {
        public ResTable_ref Parent { get; set; }

        public uint Count { get; set; }
    }

    /// <summary>
    /// One name/value item of a complex resource entry.
    /// </summary>
    public class ResTable_map
    {
        public ResTable_ref Name { get; set; }

        public Res_value Value { get; set; }
    }
}
