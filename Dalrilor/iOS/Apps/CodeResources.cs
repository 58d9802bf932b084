using System.IO;

namespace Dalrilor.iOS.Apps
{
    /// <summary>
    /// Represents the <c>_CodeSignature/CodeResources</c> property list of a signed bundle, which
    /// holds the hashes of the bundle's files.
    /// </summary>
    public class CodeResources : PropertyList
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CodeResources"/> class.
        /// </summary>
        /// <param name="stream">
        /// The stream containing the serialized property list.
        /// </param>
        public CodeResources(Stream stream) : base(stream)
        {
        }
    }
}
