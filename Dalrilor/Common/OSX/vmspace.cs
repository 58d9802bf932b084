namespace Dalrilor.Common.OSX
{
    /// <summary>
    /// Field order and sizes are kept in line with the native vmspace layout, so do not reorder
    /// them.
    /// </summary>
    internal struct vmspace
    {
        /// <summary>
        /// Reference count on structure itself.
        /// </summary>
        public int vm_refcnt;

        public long vm_shm;

        public int vm_rssize;

        /// <summary>
        /// RSS when vmspace last swapped
        /// </summary>
        public int vM_swrss;

        public int vm_tsize;

        public int vm_dsize;

        public int vm_ssize;

        /// <summary>
        /// Addresses are held as long so they fit 64-bit pointers.
        /// </summary>
        public long vm_taddr;

        public long vm_daddr;

        public long vm_maxsaddr;
    }
}
