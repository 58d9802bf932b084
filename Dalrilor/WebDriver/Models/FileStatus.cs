namespace Dalrilor.WebDriver.Models
{
    using System.IO;

    /// <summary>
    /// Contains information about a specific file on the server.
    /// </summary>
    public class FileStatus
    {
        /// <summary>
        /// Gets or sets the path of the file.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the file is found.
        /// </summary>
        public bool Found { get; set; }
    }
}
