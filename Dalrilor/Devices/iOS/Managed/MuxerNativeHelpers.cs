/*
 * Passes a default MuxerHeader to a native import whose library is never expected to load, so the
 * call itself is what matters, not any result.
 */
using System;
using System.Runtime.InteropServices;

namespace Dalrilor.Devices.iOS.Managed
{
    public static class MuxerNativeHelpers
    {
        [DllImport("stub", EntryPoint = "Missing")]
        private static extern void EnsureHeader(MuxerHeader header);

        /// <summary>
        /// Ensures that the marshaller will work.
        /// </summary>
        public static void EnsureMarshal()
        {
            try
            {
                // Only DllNotFoundException is caught here; any other exception from this call
                // reaches the caller.
                EnsureHeader(default(MuxerHeader));
            }
            catch (DllNotFoundException)
            {
                // Expected
            }
        }
    }
}
