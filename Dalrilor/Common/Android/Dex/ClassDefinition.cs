/*
 * Holds one class definition read from a dex file, with its name, access flags, superclass,
 * interfaces, source file index, and direct and virtual methods; the three lists start empty.
 */
using System.Collections.Generic;

namespace Dalrilor.Common.Android.Dex
{
    public class ClassDefinition
    {
        public ClassDefinition()
        {
            this.DirectMethods = new List<Method>();
            this.VirtualMethods = new List<Method>();
            this.Interfaces = new List<string>();
        }

        public string Name { get; set; }

        public AccessFlags AccessFlags { get; set; }

        public string SuperClassName { get; set; }

        public List<string> Interfaces { get; set; }

        /// <summary>
        /// This is the raw index copied from the class definition item and is not resolved to a
        /// string.
        /// </summary>
        public uint SourceFileIndex { get; set; }

        public List<Method> DirectMethods { get; set; }

        public List<Method> VirtualMethods { get; set; }
    }
}
