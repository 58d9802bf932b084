using System;

namespace Dalrilor.Common.Processes
{
    /// <summary>
    /// Provides access to process parameters.
    /// </summary>
    public static partial class ProcessInformation
    {
        /// <summary>
        /// Rethrows Win32Exception with the pid added and the same NativeErrorCode. Other exception
        /// types pass through unchanged.
        /// </summary>
        public static string GetCommandLine(int processId)
        {
            try
            {
                return GetProcessParametersString(processId, PebProcessParametersMember.CommandLine);
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                throw new System.ComponentModel.Win32Exception(e.NativeErrorCode, $"Failed to get the command line for process {processId}. {e.Message}");
            }
        }

        /// <summary>
        /// Gets the offset of the PEB.ProcessParameters member.
        /// </summary>
        private static int GetProcessParametersOffset(bool isTargetProc64Bit)
        {
            // typedef struct _PEB {
            //            - BYTE Reserved1[2];
            //              BYTE BeingDebugged;
            //            - BYTE Reserved2[1];
            //            - PVOID Reserved3[2];
            //              PPEB_LDR_DATA Ldr;
            //              PRTL_USER_PROCESS_PARAMETERS ProcessParameters;   !!! here
            // ....

            // Skip Reserved1[2], BeingDebugged, Reserved2[1], Reserved3[2] and Ldr
            // Additional 4 bytes for x64 are to preserve the pointer size alignment

            if (!isTargetProc64Bit)
            {
                // For 32-bit: 2 + 1 + 1 bytes, two 4-byte pointers, then the 4-byte Ldr pointer =
                // 16 (0x10).
                return 2 + 1 + 1 + (2 * 4) + 4;
            }
            else
            {
                // For 64-bit: the first 4 bytes are padded to 8 so the pointers are aligned. Then
                // come two 8-byte pointers and the 8-byte Ldr = 32 (0x20).
                return 2 + 1 + 1 + 4 + (2 * 8) + 8;
            }
        }

        /// <summary>
        /// Gets the offset of a member of the PEB.ProcessParameters structure.
        /// </summary>
        private static int GetProcessParametersMemberOffset(PebProcessParametersMember offsetType, bool isTargetProc64Bit)
        {
            // typedef struct _RTL_USER_PROCESS_PARAMETERS {
            //   BYTE Reserved1[16];
            //   PVOID Reserved2[10];
            //   UNICODE_STRING ImagePathName;
            //   UNICODE_STRING CommandLine;                              !!! here
            // } RTL_USER_PROCESS_PARAMETERS, *PRTL_USER_PROCESS_PARAMETERS;

            switch (offsetType)
            {
                // Both values fall inside the Reserved2 block of the layout above and are not
                // derived from it.
                case PebProcessParametersMember.CurrentDirectory:
                    if (!isTargetProc64Bit)
                    {
                        return 0x24;
                    }
                    else
                    {
                        return 0x38;
                    }
                case PebProcessParametersMember.CommandLine:
                    // For x64:
                    // Skip Reserved1[16] (0x10), Reserved2[10] (0x50), ImagePathName (16)
                    // For Wow64 (32-bit process on 64-bit OS):
                    // Skip Reserved1[16] (0x10), Reserved2[10] (0x28), ImagePathName (8)
                    if (!isTargetProc64Bit)
                    {
                        // 0x10 + ten 4-byte pointers (0x28) + an 8-byte UNICODE_STRING = 0x40.
                        return 0x40;
                    }
                    else
                    {
                        // 0x10 + ten 8-byte pointers (0x50) + a 16-byte UNICODE_STRING = 0x70.
                        return 0x70;
                    }
                default:
                    // Any member other than the two handled above is rejected.
                    throw new ArgumentException("unknown PebProcessParametersMember offset type");
            }
        }
    }
}
