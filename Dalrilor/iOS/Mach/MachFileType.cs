namespace Dalrilor.iOS.Mach
{
    /// <summary>
    /// Values of the filetype field in the header, and the ordering carries no meaning.
    /// </summary>
    public enum MachFileType
    {
        /// <summary>
        ///	The type of a standard object file.
        /// </summary>
        Object = 0x1,

        /// <summary>
        ///	The type of a standard executable.
        /// </summary>
        Execute = 0x2,

        /// <summary>
        ///	The type of a VM shared library.  This shared library has no linkedit information.
        ///	Instead it's intended for use with a fixed VM shared library
        ///	address in the shared library. See the
        ///	-segs_read_only_addr option for more information.
        /// </summary>
        FixedVMLibrary = 0x3,

        /// <summary>
        ///	The type of a core file. This type of file contains no code.
        ///	The core files data pages are placed in the file until the first pages of the file and
        ///	the other file types where the data pages are at the end
        ///	of the file.  This allows the core files data pages to
        ///	grow without changing the size of the load commands at the
        ///	location in the file they are put.  The debugger may look
        ///	for any type load command, Note: Even though the kernel may
        ///	load and map this type it may not be able to run it.  This
        ///	type is for program debugger access to a core file.
        /// </summary>
        Core = 0x4,

        /// <summary>
        ///	The type of a preloaded executable. This type of file is
        ///	not directly runnable. It must be have all it's fix up information
        ///	and linkedit data stripped out usually after a load based on
        ///	a ldfile(1) type preload specification.
        /// </summary>
        Preload = 0x5,

        /// <summary>
        ///	The type of a dynamically bound shared library.
        /// </summary>
        Dylib = 0x6,

        /// <summary>
        ///	The type of a dynamic link editor command. Note: this type
        ///	of file can only be the object of dyld(1), the dynamic link editor.
        /// </summary>
        Dylinker = 0x7,

        /// <summary>
        ///	The type of a dynamically bound bundle. This type of
        ///	file is not linked into another image but can be dynamically
        ///	linked in after the program has begun executing by using the
        ///	Link Editor APIs provided by dyld(3).
        /// </summary>
        Bundle = 0x8,

        /// <summary>
        ///	This file is a dynamic library stub. Which is a file that has all
        ///	the public symbols, but no actual code or data.
        ///	UNUSED in current macOS
        /// </summary>
        DylibStub = 0x9,

        /// <summary>
        ///	Companion file with only debug sections.
        /// </summary>
        DebugSym = 0xa,

        /// <summary>
        ///	A kext bundle, which is like a dynamic library bundle,
        ///	but may also be unloaded.
        /// </summary>
        KextBundle = 0xb,
    }
}
