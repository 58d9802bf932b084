namespace Dalrilor.iOS.Mach
{
    /// <summary>
    /// Some values OR in REQ_DYLD, so strip bit 31 before comparing a raw value with a base number.
    /// </summary>
    public enum LoadCommandType : uint
    {
        /// <summary>
        /// The dynamic linker can never handle, no matter how old it is, this load command.
        /// Note some of the bit fields are in the same position as the LoadCommandType bits.
        /// If it is invalid it will look like the unknown LoadCommandType.  Since most of
        /// the current LoadCommands have LoadCommandType bits less then 0x100,  0x80000000
        /// LoadCommandType bit is used to indicate that the LoadCommand is required to be
        /// understood by the dynamic linker.  Currently dyld returns an error when it sees
        /// a command that it does not understand (it does nothing with LoadCommands that
        /// have either this bit OR-ed into the LoadCommandType).
        /// </summary>
        REQ_DYLD = 0x80000000,

        /// <summary>
        /// A <see cref="SegmentLoadCommand" />.
        /// </summary>
        SEGMENT = 0x1,
        SYMTAB = 0x2,
        SYMSEG = 0x3,
        THREAD = 0x4,
        UNIXTHREAD = 0x5,
        LOADFVMLIB = 0x6,
        IDFVMLIB = 0x7,
        IDENT = 0x8,
        FVMFILE = 0x9,
        PREPAGE = 0xa,
        DYSYMTAB = 0xb,
        LOAD_DYLIB = 0xc,
        ID_DYLIB = 0xd,
        IdDynamicLibrary = ID_DYLIB,
        LOAD_DYLINKER = 0xe,
        ID_DYLINKER = 0xf,
        PREBOUND_DYLIB = 0x10,
        ROUTINES = 0x11,
        SUB_FRAMEWORK = 0x12,
        SUB_UMBRELLA = 0x13,
        SUB_CLIENT = 0x14,
        SUB_LIBRARY = 0x15,
        TWOLEVEL_HINTS = 0x16,
        PREBIND_CKSUM = 0x17,
        /// <summary>
        /// With the bit set, a loader that does not know this command must refuse the file rather
        /// than skip it.
        /// </summary>
        LOAD_WEAK_DYLIB = (0x18 | REQ_DYLD), //0x80000018
        SEGMENT_64 = 0x19,        /* 64-bit segment of values to be loaded */
        ROUTINES_64 = 0x1a,       /* 64-bit image routines */
        UUID = 0x1b,
        RPATH = (0x1c | REQ_DYLD),	/* runpath additions */
        CODE_SIGNATURE = 0x1d,	/* local of code signature */
        SEGMENT_SPLIT_INFO = 0x1e, /* local of info to split segments */
        REEXPORT_DYLIB = (0x1f | REQ_DYLD),
        LAZY_LOAD_DYLIB = 0x20,	/* delay load of dylib until first use */
        ENCRYPTION_INFO = 0x21,	/* encrypted segment information */
        DYLD_INFO = 0x22,	/* compressed dyld information */
        /// <summary>
        /// Only REQ_DYLD separates this from DYLD_INFO, so 0x80000022 and 0x22 name different
        /// commands.
        /// </summary>
        DYLD_INFO_ONLY = (0x22 | REQ_DYLD),	/* compressed dyld information only */
        LOAD_UPWARD_DYLIB = (0x23 | REQ_DYLD), /* load upward dylib */
        VERSION_MIN_MACOSX = 0x24,   /* build for MacOSX min OS version */
        VERSION_MIN_IPHONEOS = 0x25,   /* build for iPhoneOS min OS version */
        FUNCTION_STARTS = 0x26, /* compressed table of function start addresses */
        DYLD_ENVIRONMENT = 0x27,	/* string for dyld to treat
							like environment variable */
        MAIN = (0x28 | REQ_DYLD),	/* replacement for LC_UNIXTHREAD */
        DATA_IN_CODE = 0x29,	/* table of non-instructions in __text */
        SOURCE_VERSION = 0x2A,	/* source version used to build binary */
        DYLIB_CODE_SIGN_DRS = 0x2B,	/* Code signing DRs copied from linked dylibs */
        ENCRYPTION_INFO_64 = 0x2C,	/* 64-bit encrypted segment information */
        LINKER_OPTION = 0x2D, /* linker options in MH_OBJECT files */
        LINKER_OPTIMIZATION_HINT = 0x2E, /* optimization hints in MH_OBJECT files */
        VERSION_MIN_TVOS = 0x2F,   /* build for AppleTV min OS version */
        VERSION_MIN_WATCHOS = 0x30,   /* build for Watch min OS version */
        NOTE = 0x31,     /* arbitrary data included within a Mach-O file */
        BUILD_VERSION = 0x32,     /* build for platform min OS version */
        /// <summary>
        /// Payload is located by a data offset and size, just like other linkedit data commands.
        /// </summary>
        DYLD_EXPORTS_TRIE = (0x33 | REQ_DYLD), /* used with linkedit_data_command, payload is trie */
        DYLD_CHAINED_FIXUPS = (0x34 | REQ_DYLD), /* used with linkedit_data_command */
    }
}
