using Dalrilor.Common.IO;
using Dalrilor.Primitives;
using System;
using System.Drawing.Imaging;
using System.Text;

namespace Dalrilor.Common
{
    /// <summary>
    /// Represents an image.
    /// </summary>
    public class ImageData
    {
        /// <summary>
        /// Gets or sets the format of the image.
        /// </summary>
        public ImageFormat Format
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the file name of the underlying image.
        /// </summary>
        public string OriginalFileName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the raw data of the image.
        /// </summary>
        public byte[] Data
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the image format from an extension.
        /// </summary>
        /// <param name="extension">The file extension.</param>
        /// <param name="data">The image bytes.</param>
        /// <param name="originalFileName">The original file name.</param>
        /// <returns>The <see cref="ImageFormat"/> of the image.</returns>
        public static ImageFormat GetImageFormat(string extension, byte[] data, string originalFileName)
        {
            // Order matters. The extension is checked first, but PNG and WebP also match by
            // header. Example: ".gif" with PNG bytes returns Png, while ".jpg" with PNG bytes
            // returns Jpeg.
            if (string.Equals(extension, ".jpg", StringComparison.OrdinalIgnoreCase))
            {
                return ImageFormat.Jpeg;
            }
            else if (string.Equals(extension, ".jpeg", StringComparison.OrdinalIgnoreCase))
            {
                return ImageFormat.Jpeg;
            }
            else if (string.Equals(extension, ".png", StringComparison.OrdinalIgnoreCase) || IsPngHeader(data))
            {
                return ImageFormat.Png;
            }
            else if (string.Equals(extension, ".gif", StringComparison.OrdinalIgnoreCase))
            {
                return ImageFormat.Gif;
            }
            else if (string.Equals(extension, ".webp", StringComparison.OrdinalIgnoreCase) || IsWebPHeader(data))
            {
                return MobileImageFormat.WebP;
            }

            // A null or unknown extension whose bytes carry neither header ends here, since
            // string.Equals with null is false.
            throw new ArgumentOutOfRangeException(nameof(extension), $"The extension {extension} is not a valid image extension. Could not determine the format of image ${originalFileName}");
        }

        /// <summary>
        /// Determines whether the image uses the PNG format.
        /// </summary>
        /// <param name="data">The bytes of the image.</param>
        /// <returns><c>true</c> if the image uses the PNG format; otherwise, false.</returns>
        public static bool IsPngHeader(byte[] data)
        {
            // http://www.libpng.org/pub/png/spec/iso/index-object.html#5PNG-file-signatures
            var pngHeader = new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 };

            // A null buffer or one shorter than the 8-byte signature returns false instead of
            // throwing.
            if (data == null || data.Length < pngHeader.Length)
            {
                return false;
            }

            for (var i = 0; i < pngHeader.Length; i++)
            {
                if (data[i] != pngHeader[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Determines whether the specified data is a valid WebP  header.
        /// </summary>
        /// <param name="data">The image data.</param>
        /// <returns><c>true</c> when the image uses the WebP format; otherwise <c>false</c>.</returns>
        public static bool IsWebPHeader(byte[] data)
        {
            // RIFF layout: "RIFF" at bytes 0–3, a 4-byte size at 4–7 that is not compared, then
            // "WEBP" at bytes 8–11.
            byte[] webPHeader = Encoding.ASCII.GetBytes("RIFF");
            byte[] webPFormat = Encoding.ASCII.GetBytes("WEBP");

            // Buffers under 20 bytes return false. The comparisons below read only bytes 0–11.
            if (data == null || data.Length < 20)
            {
                return false;
            }

            for (var i = 0; i < webPHeader.Length; i++)
            {
                if (data[i] != webPHeader[i])
                {
                    return false;
                }
            }

            for (var i = 0; i < webPFormat.Length; i++)
            {
                if (data[8 + i] != webPFormat[i])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
