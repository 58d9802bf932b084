/*
 * Mach-O section name constants for lookups by name; each one fits the 16-byte name field of a
 * section header.
 */
namespace Dalrilor.iOS.Mach
{
    internal static class SectionNames
    {
        public const string Text = "__text";
        public const string FixedVMLibInit0 = "__fvmlib_init0";
        public const string FixedVMLibInit1 = "__fvmlib_init1";
        public const string Data = "__data";
        public const string Bss = "__bss";
        public const string Common = "__common";
        /// <summary>
        /// ObjC is the __OBJC segment name, and the next four constants are the section names that
        /// sit under it.
        /// </summary>
        public const string ObjC = "__OBJC";
        public const string ObjCSymbols = "__symbol_table";
        public const string ObjCModules = "__module_info";
        public const string ObjcStrings = "__selector_strs";
        public const string ObjcRefs = "__selector_refs";
        /// <summary>
        /// Section names that belong to the __ICON segment.
        /// </summary>
        public const string IconHeader = "__header";
        public const string IconTiff = "__tiff";
    }
}
