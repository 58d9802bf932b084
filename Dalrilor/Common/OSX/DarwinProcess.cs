/*
 * Reads another process's command-line arguments through native kernel queries. GetArguments asks
 * sysctl for the maximum size of the argument area, fetches the process's raw KERN_PROCARGS2 block
 * into an unmanaged buffer of that size, and passes a managed copy to ExtractArguments, which
 * splits it into strings. Kvm is a second route through the kvm library that returns one string.
 * kinfo_proc mirrors a native process record as two nested structures.
 */
namespace Dalrilor.Common.OSX
{
    using System;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;

    internal static class DarwinProcess
    {
        public static string[] GetArguments(int pid)
        {
            int[] mib = new int[3];
            mib[0] = SysCtl.CTL_KERN;
            mib[1] = SysCtl.KERN_ARGMAX;

            // argmax is a 4-byte int, so the output length given to sysctl starts at 4. Only the
            // first two mib entries are passed, hence mib.Length - 1.
            int argmaxCtlSize = 4;
            int argmax = 0;
            if (0 != SysCtl.sysctl(mib, mib.Length - 1, ref argmax, ref argmaxCtlSize, IntPtr.Zero, 0))
            {
                throw new Exception($"Failed to call get the arguments for PID {pid}. Failed to get KERN_ARGMAX.");
            }

            // The error branch below frees this buffer before throwing, and the success path frees
            // it after copying.
            IntPtr procargsPtr = Marshal.AllocHGlobal(argmax);

            mib = new int[4];
            mib[0] = SysCtl.CTL_KERN;
            mib[1] = SysCtl.KERN_PROCARGS2;
            mib[2] = pid;

            // Three mib entries are passed: kernel, procargs and pid. sysctl lowers argmax to the
            // number of bytes it actually wrote, so the copy below takes only that many.
            if (SysCtl.sysctl(mib, mib.Length - 1, procargsPtr, ref argmax, IntPtr.Zero, 0) == -1)
            {
                Marshal.FreeHGlobal(procargsPtr);
                throw new Exception($"Failed to call get the arguments for PID {pid}. Failed to get KERN_PROCARGS2.");
            }

            byte[] processMemory = new byte[argmax];
            Marshal.Copy(procargsPtr, processMemory, 0, argmax);
            Marshal.FreeHGlobal(procargsPtr);
            return ExtractArguments(processMemory);
        }

        /// <summary>
        /// The block is read as a 4-byte argc, the executable path, zero padding, and then argc
        /// null-terminated strings. The loop reads argc + 2 items: slot 0 is the path, slot 1 is an
        /// empty placeholder for the skipped padding, and the rest are the arguments. The first two
        /// slots are removed at the end, so with argc 2 the loop reads four items and two strings
        /// are returned. Each byte becomes one char.
        /// </summary>
        public static string[] ExtractArguments(byte[] processMemory)
        {
            if (processMemory == null)
            {
                throw new ArgumentNullException(nameof(processMemory));
            }

            Collection<string> result = new Collection<string>();

            using (MemoryStream stream = new MemoryStream(processMemory))
            {
                using (BinaryReader br = new BinaryReader(stream))
                {
                    int count = br.ReadInt32();
                    count += 2;
                    StringBuilder sb = new StringBuilder();
                    byte b = 0;
                    for (int i = 0; i < count; i++)
                    {
                        sb.Clear();
                        if (i == 1)
                        {
                            // Skip all zero padding bytes that follow the executable path.
                            while (stream.Position < stream.Length && processMemory[stream.Position] == 0)
                            {
                                stream.Position++;
                            }

                            result.Add(string.Empty);
                            continue;
                        }

                        // ReadByte throws EndOfStreamException if the block ends before a zero
                        // byte.
                        while ((b = br.ReadByte()) != 0)
                        {
                            sb.Append((char)b);
                        }

                        result.Add(sb.ToString());
                    }
                }

                result.RemoveAt(0);
                result.RemoveAt(0);
                return result.ToArray();
            }
        }
    }

    /// <summary>
    /// Sequential layout keeps the two fields in the native order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct kinfo_proc
    {
        public extern_proc kp_proc;      /* proc structure */
        public eproc kp_eproc;           /* eproc structure */

        public override string ToString()
        {
            return $"Process {kp_proc.p_pid}";
        }
    }


    public static class Kvm
    {
        [DllImport("System", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr kvm_open(
            string execfile,
            string corefile,
            string swapFile,
            AccessFlags flags,
            string errstr);

        [DllImport("System", CallingConvention = CallingConvention.Cdecl)]
        static extern int kvm_close(IntPtr kd);

        [DllImport("System", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr kvm_getprocs(IntPtr kd, KernelProcessIdentifier op, int arg, ref int cnt);

        [DllImport("System", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr kvm_getargv(IntPtr kd, IntPtr p, int nchr);

        public static string GetArguments(int pid)
        {
            var handle = kvm_open(null, null, null, AccessFlags.ReadOnly, "dalrilor");
            int procsCnt = 0;

            IntPtr procs = kvm_getprocs(handle, KernelProcessIdentifier.KERN_PROC_PID, pid, ref procsCnt);
            // kvm_getargv returns an array of string pointers. Only the first pointer is read and
            // converted, so the result is a single string.
            var result = Marshal.PtrToStringAnsi(Marshal.PtrToStructure<IntPtr>(kvm_getargv(handle, procs, 0)));
            kvm_close(handle);

            return result;
        }
    }
}
