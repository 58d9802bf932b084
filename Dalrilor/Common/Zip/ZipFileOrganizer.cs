using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalrilor.Common.IO;

namespace Dalrilor.Common.Zip
{
    /// <summary>
    /// Provides a way to move directories contained within a zip file to the start of that file.
    /// It is based on this Stackoverflow question: https://stackoverflow.com/questions/14141652/how-to-move-a-directory-within-a-zip-file-without-extracting-the-file
    /// </summary>
    public static class ZipFileOrganizer
    {
        /// <summary>
        /// Rewrites the archive at path so its entries are in name order, using the default string
        /// comparer. The new archive is built in a temp file and then copied over the original.
        /// Directory entries stay directories.
        /// </summary>
        public static void Reorganize(string path)
        {
            using (var tmp = new TempFile())
            using (var tmpStream = File.Open(tmp.FileName, FileMode.Open, FileAccess.ReadWrite))
            {
                // This block closes the source file and both archives before the source is
                // truncated and overwritten below.
                using (var srcStream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var oldArchive = ZipArchiveFactory.Open(srcStream, true))
                using (var newArchive = ZipArchiveFactory.Create(tmpStream))
                {
                    // Iterate over all the file names in the archive, sorted alphabetically.
                    foreach (var fileName in oldArchive.EntryNames.OrderBy(z => z))
                    {
                        // If the entry is a directory, create the new directory
                        if (oldArchive.IsDirectory(fileName))
                        {
                            newArchive.CreateDirectory(fileName);
                            continue;
                        }

                        // Create the entry in the new archive.
                        newArchive.CreateEntry(fileName, oldArchive.GetEntryStream(fileName, EntryOpenOptions.None));
                    }
                }

                // Overwrite the souce file; note that the source file currently contains a ZipArchive; this will overwrite that ZipArchive.
                using (var finalStream = File.Open(path, FileMode.Truncate))
                {
                    // Copy from the temporary file back to the source file.
                    tmpStream.Position = 0;
                    // FileMode.Truncate empties the source before the copy, so an exception while
                    // copying leaves it only partly written.
                    tmpStream.CopyTo(finalStream);
                }
            }
        }
    }
}
