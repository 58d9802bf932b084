namespace Dalrilor.Runtime
{
    /// <summary>
    /// Presents information about the disk usage on a remote operating system.
    /// </summary>
    public interface IDiskInformation
    {
        /// <summary>
        /// Gets the name of the disk.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the size of the disk, in bytes.
        /// </summary>
        long TotalBytes { get; }

        /// <summary>
        /// Gets the amount of space that is used on the disk, in bytes.
        /// </summary>
        long UsedBytes { get; }
    }
}
