namespace Dalrilor.Common.Unix
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The result of a stat call, in the layout of the FileStatus structure of the runtime's
    /// System.Native shim (see <see cref="NativeMethods.Stat"/>).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct FileStatus
    {
        public FileStatusFlags Flags;
        public int Mode;
        public uint Uid;
        public uint Gid;
        public long Size;
        public long ATime;
        public long ATimeNsec;
        public long MTime;
        public long MTimeNsec;
        public long CTime;
        public long CTimeNsec;
        public long BirthTime;
        public long BirthTimeNsec;
        public long Dev;
        public long RDev;
        public long Ino;
        public uint UserFlags;
    }
}
