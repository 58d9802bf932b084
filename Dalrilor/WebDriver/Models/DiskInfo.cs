namespace Dalrilor.WebDriver.Models
{
    using Dalrilor.Runtime;
    using System;

    /// <summary>
    /// Sizes are in KB or MB, and MB values truncate: 1536 KB reads as 1 MB.
    /// </summary>
    public class DiskInfo
    {
        /// <summary>
        /// Gets or sets the name of the disk (for example, C:\).
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the total size of the disk, in kilobytes.
        /// </summary>
        public long TotalKB { get; set; }

        /// <summary>
        /// Gets the free space of the disk, in kilobytes.
        /// </summary>
        public long FreeKB { get; set; }

        /// <summary>
        /// Gets the used space of the disk, in kilobytes.
        /// </summary>
        public long UsedKB { get; set; }

        /// <summary>
        /// Gets the total size of the disk, in megabytes.
        /// </summary>
        public long TotalMB => this.TotalKB / 1024;

        /// <summary>
        /// Gets the free space of the disk, in megabytes.
        /// </summary>
        public long FreeMB => this.FreeKB / 1024;

        /// <summary>
        /// Gets the used space of the disk, in megabytes.
        /// </summary>
        public long UsedMB => this.UsedKB / 1024;

        /// <summary>
        /// Gets or sets the disk's free space percentage.
        /// </summary>
        public int FreePercentage { get; set; }

        public static DiskInfo CopyFrom(IDiskInformation d)
        {
            if (d == null)
            {
                throw new ArgumentNullException(nameof(d));
            }

            // FreeKB is taken from the byte difference, so it can differ from TotalKB - UsedKB by
            // one. Example: 1,000,000,000 total and 333,000,000 used bytes give FreePercentage 66,
            // truncated from 66.7.
            return new DiskInfo()
            {
                FreeKB = (d.TotalBytes - d.UsedBytes) / 1024,
                FreePercentage = (int)(100 - (100 * (double)d.UsedBytes / d.TotalBytes)),
                Name = d.Name,
                TotalKB = d.TotalBytes / 1024,
                UsedKB = d.UsedBytes / 1024
            };
        }
    }
}
