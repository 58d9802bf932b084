using System;

namespace Dalrilor.iOS.Mach
{
    /// <summary>
    /// The low three bits combine freely, so VM_PROT_ALL is 1 | 2 | 4, which is 7.
    /// </summary>
    [Flags]
    public enum VmProtection
    {
        VM_PROT_NONE = 0x0,
        VM_PROT_READ = 0x1,
        VM_PROT_WRITE = 0x2,
        VM_PROT_EXECUTE = 0x4,
        VM_PROT_DEFAULT = VM_PROT_READ | VM_PROT_WRITE,
        VM_PROT_ALL = VM_PROT_READ | VM_PROT_WRITE | VM_PROT_EXECUTE,
        VM_PROT_NO_CHANGE = 0x08, /* Not pass to vm_region, "must not granted" */
        VM_PROT_COPY = 0x10, /* Not pass to vm_region */
        /// <summary>
        /// Shares the value 0x10 with VM_PROT_COPY, so the two cannot be told apart.
        /// </summary>
        VM_PROT_WANTS_COPY = 0x10,
        VM_PROT_TRUSTED = 0x20, /* Not pass to vm_region */
        VM_PROT_IS_MASK = 0x40, /* Did not used anymore, "must not" be interpreted as a MAP_MEM_* request */
    }
}
