using System.Text;

namespace Dalrilor.Common
{
    /// <summary>
    /// Provides extension methods for the <see cref="StringBuilder"/> class.
    /// </summary>
    public static class StringBuilderExtensions
    {
        /// <summary>
        /// Appends a line ended by a carriage return and a line feed, whatever the platform's own
        /// line ending is; JAR manifests and signature files need that ending.
        /// </summary>
        /// <param name="builder">The <see cref="StringBuilder"/> to append to.</param>
        /// <param name="value">The text of the line, or <see langword="null"/> for an empty line.</param>
        /// <returns>The same <see cref="StringBuilder"/>.</returns>
        public static StringBuilder AppendLineW(this StringBuilder builder, string value = null)
        {
            return builder.Append(value).Append("\r\n");
        }
    }
}
