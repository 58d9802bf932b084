/*
 * Reads the identifying dylib load command from a Mach-O stream and returns that dylib's
 * current-version field as eight uppercase hex digits.
 */
using Dalrilor.iOS.Mach;
using System.IO;
using System.Linq;

namespace Dalrilor.iOS.CodeSigning
{
    public static class DylibHelper
    {
        public static string GetCommitHash(Stream stream)
        {
            var commitHash = MachFatObject.ApplyOnMachs<uint>(
                stream,
                (ar, m) =>
                {
                    m.ReadHeader();
                    var dylib = m.Commands.FirstOrDefault(c => c.CommandType == LoadCommandType.IdDynamicLibrary);
                    return ((DylibCommandExt)dylib).Value.CurrentVersion;
                });

            // Only the first value returned is used; for example, 0x1A2B3C is formatted as
            // "001A2B3C".
            var hash = commitHash.First();
            return hash.ToString("X8");
        }
    }
}
