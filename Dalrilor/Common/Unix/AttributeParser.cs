/*
 * Splits a Unix mode word into file-type bits and twelve permission bits, rebuilds the word from
 * those two parts, and renders it in the ten-character form used by ls -l. Format(uint) calls
 * Parse and then the two Format overloads, giving one type character followed by nine permission
 * characters.
 */
using System.Linq;
using System.Text;

namespace Dalrilor.Common.Unix
{
    /// <summary>
    /// Provides methods to parse the <see cref="FileType"/> and <see cref="Permissions"/>
    /// for a unix file.
    /// </summary>
    public static class AttributeParser
    {
        public static void Parse(uint fileAttributes, out FileType fileType, out Permissions permissions)
        {
            // 61440 is 0xF000, the top four bits of a 16-bit mode. 4095 is 0xFFF, the low twelve
            // bits, which hold read, write and execute plus set-user-ID, set-group-ID and sticky.
            // Bits above 16 are dropped.
            fileType = (FileType)(fileAttributes & 61440);
            permissions= (Permissions)(fileAttributes & 4095);
        }

        public static uint Compute(FileType fileType, Permissions permissions)
        {
            // Each part is masked again, so stray bits in one argument cannot spill into the other
            // field.
            return ((uint)fileType & 61440) | ((uint)permissions & 4095);
        }

        public static string Format(uint fileAttributes)
        {
            FileType fileType;
            Permissions permissions;
            Parse(fileAttributes, out fileType, out permissions);

            var builder = new StringBuilder();
            builder.Append(Format(fileType));
            builder.Append(Format(permissions));
            return builder.ToString();
        }

        public static char Format(FileType fileType)
        {
            switch (fileType)
            {
                case FileType.S_IFDIR: return 'd'; // Directory
                case FileType.S_IFREG: return '-'; // Regular file
                case FileType.S_IFLNK: return 'l';
                case FileType.S_IFSOCK: return 's';
                // Any type other than the four listed, such as a FIFO or a device, prints as '?'.
                default: return '?';
            }
        }

        public static string Format(Permissions permissions)
        {
            char[] permissionsAttributes = new char[9];
            permissionsAttributes[0] = HasPermission(permissions, Permissions.S_IRUSR) ? 'r' : '-';
            permissionsAttributes[1] = HasPermission(permissions, Permissions.S_IWUSR) ? 'w' : '-';

            // The owner execute slot also shows set-user-ID: 's' when both bits are set, and 'S'
            // when set-user-ID is set without execute. Slots 5 and 8 follow the same rule for
            // set-group-ID and for sticky, which uses 't' and 'T'.
            if (HasPermission(permissions, Permissions.S_ISUID))
            {
                permissionsAttributes[2] = HasPermission(permissions, Permissions.S_IXUSR) ? 's' : 'S';
            }
            else
            {
                permissionsAttributes[2] = HasPermission(permissions, Permissions.S_IXUSR) ? 'x' : '-';
            }

            permissionsAttributes[3] = HasPermission(permissions, Permissions.S_IRGRP) ? 'r' : '-';
            permissionsAttributes[4] = HasPermission(permissions, Permissions.S_IWGRP) ? 'w' : '-';

            if (HasPermission(permissions, Permissions.S_ISGID))
            {
                permissionsAttributes[5] = HasPermission(permissions, Permissions.S_IXGRP) ? 's' : 'S';
            }
            else
            {
                permissionsAttributes[5] = HasPermission(permissions, Permissions.S_IXGRP) ? 'x' : '-';
            }

            permissionsAttributes[6] = HasPermission(permissions, Permissions.S_IROTH) ? 'r' : '-';
            permissionsAttributes[7] = HasPermission(permissions, Permissions.S_IWOTH) ? 'w' : '-';

            if (HasPermission(permissions, Permissions.S_ISVTX))
            {
                permissionsAttributes[8] = HasPermission(permissions, Permissions.S_IXOTH) ? 't' : 'T';
            }
            else
            {
                permissionsAttributes[8] = HasPermission(permissions, Permissions.S_IXOTH) ? 'x' : '-';
            }

            return new string(permissionsAttributes);
        }

        /// <summary>
        /// True only when every bit of desired is present.
        /// </summary>
        private static bool HasPermission(Permissions permissions, Permissions desired)
            => (permissions & desired) == desired;
    }
}
