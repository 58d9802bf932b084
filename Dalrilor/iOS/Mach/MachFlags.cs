using System;

namespace Dalrilor.iOS.Mach
{
    /// <summary>
    /// Contains constants that you can use to determine how 
    /// dyld loads and binds an image.
    /// </summary>
    [Flags]
    public enum MachFlags
    {
        /// <summary>
        /// The object file has no undefined references.
        /// </summary>
        NoUndefinedReferences = 0x1,

        /// <summary>
        /// The file is the output of an incremental link against a base file.
        /// </summary>
        IncrementalLink = 0x2,

        /// <summary>
        /// The file is input for the dynamic linker and cannot be statically link edited.
        /// </summary>
        DynamicLinker = 0x4,

        /// <summary>
        /// The dyld should bind all undefined references when the file is loaded.
        /// </summary>
        BindAtLoad = 0x8,

        /// <summary>
        /// The file's undefined references are prebound.
        /// </summary>
        Prebound = 0x10,

        /// <summary>
        /// The file has its read-only and read-write segments split.
        /// </summary>
        SplitSegments = 0x20,

        /// <summary>
        /// Indicates that the shared library initialization routine is to be run lazily.
        /// </summary>
        [Obsolete]
        LazyInit = 0x40,

        /// <summary>
        /// The image is using two-level name space bindings.
        /// </summary>
        TwoLevel = 0x80,

        /// <summary>
        /// The executable is forcing all images to use flat name space bindings.
        /// </summary>
        ForceFlat = 0x100,

        /// <summary>
        /// This umbrella guarantees no multiple definitions of symbols are in the encapsulated subframeworks.
        /// </summary>
        NoMultiDefs = 0x200,

        /// <summary>
        /// Do not have the dynamic linker use any existing prebinding information.
        /// </summary>
        NoFixPrebinding = 0x400,

        /// <summary>
        /// The file is a prebound image whose prebinding agrees with all of the libraries upon which it depends.
        /// </summary>
        Prebindable = 0x800,

        /// <summary>
        /// The file's undefined references are prebound (all two-level namespace modules specifically bind).
        /// </summary>
        AllModsBound = 0x1000,

        /// <summary>
        /// The file's sections can be divided, and the static link editor can break out referenced symbols.
        /// </summary>
        SubsectionsViaSymbols = 0x2000,

        /// <summary>
        /// Marks an image that has been canonicalized by being unprebound.
        /// </summary>
        Canonical = 0x4000,

        /// <summary>
        /// Treat undefined symbols as weak.
        /// </summary>
        WeakDefines = 0x8000,

        /// <summary>
        /// Marks an image that uses weak symbols.
        /// </summary>
        BindsToWeak = 0x10000,

        /// <summary>
        /// Allow stack execution.
        /// </summary>
        AllowStackExecution = 0x20000,

        /// <summary>
        /// Marks an image that is safe to use in a process running as root.
        /// </summary>
        RootSafe = 0x40000,

        /// <summary>
        /// Marks an image that is safe to use in a setuid process.
        /// </summary>
        SetuidSafe = 0x80000,

        /// <summary>
        /// Do not make undefined symbols in reexported dylibs weak.
        /// </summary>
        NoReexportedDylibs = 0x100000,

        /// <summary>
        /// The file is position independent and suitable to load at a random
        /// address.  This means it has:
        /// LINKEDIT relative load commands
        /// Obsolete.
        /// </summary>
        PIE = 0x200000,

        /// <summary>
        /// The image may be left out of the load if nothing in it is referenced.
        /// </summary>
        DeadStrippableDylib = 0x400000,

        /// <summary>
        /// The image holds thread-local variable descriptors, which pairs with the thread local
        /// section types.
        /// </summary>
        HasTlvDescriptors = 0x800000,

        /// <summary>
        /// Asks for heap pages to be mapped without execute permission.
        /// </summary>
        NoHeapExecution = 0x1000000
    }
}
