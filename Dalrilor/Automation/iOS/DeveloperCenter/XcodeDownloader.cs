/*
 * Finds the most recently published Xcode disk image in the client's download listing and saves it
 * to a file in a given directory. It first checks that the directory exists. It also checks that
 * the directory's drive has room for the file plus 100 MB. The transfer is done by the client,
 * with progress and the cancellation token passed through.
 */
namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    internal class XcodeDownloader
    {
        public XcodeDownloader(IDeveloperCenterClient client)
        {
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            this.Client = client;
        }

        public IDeveloperCenterClient Client { get; private set; }

        public async Task Download(string targetDirectory, IProgress<int> progress, CancellationToken cancellationToken)
        {
            if (!Directory.Exists(targetDirectory))
            {
                throw new DirectoryNotFoundException();
            }

            // Keeps downloads in category 187 whose names start with Xcode and whose only file is
            // a .dmg; entries with zero or several files get a null file and drop out. First
            // throws if nothing matches.
            DownloadFile download = this.Client.ListDownloads()
                .Downloads.Select(d => new { d, f = d.Files.Count() == 1 ? d.Files.Single() : null })
                .Where(a => a.d.Categories.Any(c => c.Id == 187) && a.d.Name.StartsWith("Xcode") && a.f?.FileFormat?.Extension == ".dmg")
                .OrderByDescending(a => a.d.DatePublished)
                .Select(a => a.d)
                .ToArray()
                .First()
                .Files
                .Single();

            string root = Directory.GetDirectoryRoot(targetDirectory);

            // Single throws if no drive, or more than one, has a root equal to the directory's
            // root.
            DriveInfo info = DriveInfo.GetDrives().Single(d => string.Equals(d.RootDirectory.FullName, root, StringComparison.OrdinalIgnoreCase));

            // Example: a 10,000,000,000-byte file needs at least 10,104,857,600 bytes free, since
            // 100 × 1024 × 1024 is 104,857,600.
            if (info.AvailableFreeSpace < download.FileSize + (100L * 1024 * 1024))
            {
                throw new IOException($"The file {download.FileName} is {download.FileSize} bytes large, but the disk only has {info.AvailableFreeSpace} available. You must have at least the file size + 100 MB of available disk space");
            }

            string targetFile = Path.Combine(targetDirectory, download.FileName);

            // FileMode.Create overwrites any existing file with that name. The stream is disposed
            // whether the client's download completes or throws.
            using (Stream stream = File.Open(targetFile, FileMode.Create, FileAccess.Write))
            {
                await this.Client.Download(download, stream, progress, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
