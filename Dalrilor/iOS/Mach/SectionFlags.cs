using System;

namespace Dalrilor.iOS.Mach
{
    /// <summary>
    /// Not a pure flags set, because values below 0x100 are an enumerated type and must not be
    /// OR-ed together.
    /// </summary>
    [Flags]
    public enum SectionFlags : uint
    {
        /// <summary>
        /// 256 section types
        /// </summary>
        SECTION_TYPE = 0x000000ff,

        /// <summary>
        /// 24 section attributes
        /// </summary>
        SECTION_ATTRIBUTES = 0xffffff00,

        /// <summary>
        /// regular section
        /// </summary>
        S_REGULAR = 0x0,

        /// <summary>
        /// zero fill on demand section
        /// </summary>
        S_ZEROFILL = 0x1,

        /// <summary>
        /// section with only literal C strings
        /// </summary>
        S_CSTRING_LITERALS = 0x2,

        /// <summary>
        /// section with only 4 byte literals
        /// </summary>
        S_4BYTE_LITERALS = 0x3,

        /// <summary>
        /// section with only 8 byte literals
        /// </summary>
        S_8BYTE_LITERALS = 0x4,

        /// <summary>
        /// section with only pointers to literals
        /// </summary>
        S_LITERAL_POINTERS = 0x5,

        /// <summary>
        /// section with only non-lazy symbol pointers
        /// </summary>
        S_NON_LAZY_SYMBOL_POINTERS = 0x6,

        /// <summary>
        /// section with only lazy symbol pointers
        /// </summary>
        S_LAZY_SYMBOL_POINTERS = 0x7,

        /// <summary>
        /// section with only symbol stubs, byte size of stub in the reserved2 field
        /// </summary>
        S_SYMBOL_STUBS = 0x8,

        /// <summary>
        /// section with only function pointers for initialization
        /// </summary>
        S_MOD_INIT_FUNC_POINTERS = 0x9,

        /// <summary>
        /// section with only function pointers for termination
        /// </summary>
        S_MOD_TERM_FUNC_POINTERS = 0xa,

        /// <summary>
        /// section contains symbols that are to be coalesced
        /// </summary>
        S_COALESCED = 0xb,

        /// <summary>
        /// zero fill on demand section (that can be larger than 4 gigabytes)
        /// </summary>
        S_GB_ZEROFILL = 0xc,

        /// <summary>
        /// section with only pairs of function pointers for interposing
        /// </summary>
        S_INTERPOSING = 0xd,

        /// <summary>
        /// section with only 16 byte literals
        /// </summary>
        S_16BYTE_LITERALS = 0xe,

        /// <summary>
        /// section containing DTrace Object Format section
        /// </summary>
        S_DTRACE_DOF = 0xf,

        /// <summary>
        /// section with only lazy symbol pointers to lazy loaded dylibs
        /// </summary>
        S_LAZY_DYLIB_SYMBOL_POINTERS = 0x10,

        /// <summary>
        /// Section contains the offset of each thread local data section.
        /// </summary>
        S_THREAD_LOCAL_REGULAR = 0x11,

        /// <summary>
        /// Section contains the thread local zero initialization section.
        /// </summary>
        S_THREAD_LOCAL_ZEROFILL = 0x12,

        /// <summary>
        /// Section contains TLV descriptors
        /// </summary>
        S_THREAD_LOCAL_VARIABLES = 0x13,

        /// <summary>
        /// Section contains pointers to TLV descriptor functions.
        /// </summary>
        S_THREAD_LOCAL_VARIABLE_POINTERS = 0x14,

        /// <summary>
        /// Section contains pointers to functions to create TLV descriptors.
        /// </summary>
        S_THREAD_LOCAL_INIT_FUNCTION_POINTERS = 0x15,

        /// <summary>
        /// User setable attributes
        /// </summary>
        SECTION_ATTRIBUTES_USR = 0xff000000,

        /// <summary>
        /// section contains only true machine instructions
        /// </summary>
        S_ATTR_PURE_INSTRUCTIONS = 0x80000000,

        /// <summary>
        /// section contains coalesced symbols that are not to be in a ranlib table of contents
        /// </summary>
        S_ATTR_NO_TOC = 0x40000000,

        /// <summary>
        /// ok to strip static symbols in this section in files with the MH_DYLDLINK flag
        /// </summary>
        S_ATTR_STRIP_STATIC_SYMS = 0x20000000,

        /// <summary>
        /// no dead stripping
        /// </summary>
        S_ATTR_NO_DEAD_STRIP = 0x10000000,

        /// <summary>
        /// blocks are live if they reference live blocks
        /// </summary>
        S_ATTR_LIVE_SUPPORT = 0x08000000,

        /// <summary>
        /// Used with i386 code stubs written on by dyld
        /// </summary>
        S_ATTR_SELF_MODIFYING_CODE = 0x04000000,

        /// <summary>
        /// section contains debugging information
        /// </summary>
        S_ATTR_DEBUG = 0x02000000,

        /// <summary>
        /// System setable attributes
        /// </summary>
        SECTION_ATTRIBUTES_SYS = 0x00ffff00,

        /// <summary>
        /// section contains some machine instructions
        /// </summary>
        S_ATTR_SOME_INSTRUCTIONS = 0x00000400,

        /// <summary>
        /// section has external relocation entries
        /// </summary>
        S_ATTR_EXT_RELOC = 0x00000200,

        /// <summary>
        /// section has local relocation entries
        /// </summary>
        S_ATTR_LOC_RELOC = 0x00000100,
    }
}
