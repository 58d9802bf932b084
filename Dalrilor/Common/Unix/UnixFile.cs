/*
 * Checks whether the calling process may execute a file and grants it execute permission if not.
 * Stat fetches the file status and throws on Windows or on failure. GetExecuteBit picks the one
 * execute bit that applies to the caller, and both IsExecutable and EnsureExecutable test only
 * that bit.
 */
namespace Dalrilor.Common.Unix
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Provides a way to work with UNIX specific attributes of a file.
    /// </summary>
    public static class UnixFile
    {
        public static void EnsureExecutable(string path)
        {
            var fileStatus = UnixFile.Stat(path);
            var executeBit = UnixFile.GetExecuteBit(fileStatus);

            if ((fileStatus.Mode & (int)executeBit) == 0)
            {
                // The current user is not allowed to execute the file.
                // Let's add execute permissions.
                int mode = fileStatus.Mode;
                // Only the selected bit is added and every other mode bit is kept. For a file
                // owned by the caller with mode 0644, the new mode is 0744.
                mode = mode | (int)executeBit;

                if (NativeMethods.ChMod(path, mode) != 0)
                {
                    throw new IOException($"Cannot set the mode of {path} to {mode}");
                }
            }
        }

        public static bool IsExecutable(string path)
        {
            return UnixFile.IsExecutable(UnixFile.Stat(path));
        }

        private static bool IsExecutable(FileStatus fileStatus)
        {
            var executeBit = UnixFile.GetExecuteBit(fileStatus);
            return (fileStatus.Mode & (int)executeBit) != 0;
        }

        private static FileStatus Stat(string path)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                throw new PlatformNotSupportedException($"The {nameof(UnixFile)} class is not supported on Windows platforms");
            }

            FileStatus status;
            if (NativeMethods.Stat(path, out status) != 0)
            {
                throw new IOException("Cannot stat " + path);
            }

            return status;
        }

        /// <summary>
        /// The order is owner, then group, then other. The owner bit applies if the file's uid
        /// equals the effective uid, the group bit if its gid equals the effective gid, and the
        /// other bit otherwise. Supplementary groups are not compared.
        /// </summary>
        private static Permissions GetExecuteBit(FileStatus fileStatus)
        {
            if (fileStatus.Uid == NativeMethods.GetEUid())
            {
                return Permissions.S_IXUSR;
            }

            if (fileStatus.Gid == NativeMethods.GetEGid())
            {
                return Permissions.S_IXGRP;
            }

            return Permissions.S_IXOTH;
        }
    }
}
