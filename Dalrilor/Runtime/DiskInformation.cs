namespace Dalrilor.Runtime
{
    /// <summary>
    /// Provides information about a disk on an <see cref="IDevice" />.
    /// </summary>
    public class DiskInformation : IDiskInformation
    {
        /// <summary>
        /// Gets the name of the disk.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the total storage, in number of bytes, available to the application.
        /// </summary>
        public long TotalBytes { get; set; }

        /// <summary>
        /// Gets the number of bytes which are used.
        /// </summary>
        public long UsedBytes { get; set; }
    }
}
