/*
 * Reports whether a Windows process runs under WOW64, given either a handle or a process id. False
 * covers three cases: the process is not under WOW64, the query fails, or the process cannot be
 * opened with query rights. The id overload disposes its handle in a finally block.
 */
using PInvoke;
using static PInvoke.Kernel32;

namespace Dalrilor.Common.Processes
{
    public static class Is64BitChecker
    {
        public static bool IsWow64Process(SafeObjectHandle hProcess)
        {
            if (!Kernel32.IsWow64Process(hProcess, out bool returnValue))
            {
                return false;
            }

            return returnValue;
        }

        public static bool IsWow64Process(int pid)
        {
            var handle = OpenProcess((uint)ProcessAccess.PROCESS_QUERY_INFORMATION, false, pid);
            if (handle.IsInvalid)
            {
                return false;
            }

            try
            {
                return IsWow64Process(handle);
            }
            finally
            {
                handle.Dispose();
            }
        }
    }
}
