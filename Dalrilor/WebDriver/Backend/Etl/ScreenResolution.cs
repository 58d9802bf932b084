using System;

namespace Dalrilor.WebDriver.Backend.Etl
{
    /// <summary>
    /// The screen resolution of a specific device.
    /// </summary>
    internal class ScreenResolution
    {
        /// <summary>
        /// Gets or sets the screen width.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Gets or sets the screen height.
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Parses a <see cref="ScreenResolution"/> from its string presentation.
        /// </summary>
        /// <param name="value">
        /// The string presentation for the screen resolution.
        /// </param>
        /// <returns>
        /// The <see cref="ScreenResolution"/> corresponding to
        /// <paramref name="value"/>.
        /// </returns>
        public static ScreenResolution Parse(string value)
        {
            // Braces are stripped wherever they occur, so "{Width=1080, Height=1920}" becomes
            // "Width=1080, Height=1920" before splitting.
            value = value.Replace("{", string.Empty);
            value = value.Replace("}", string.Empty);

            // RemoveEmptyEntries drops empty pieces from doubled or trailing commas. An empty
            // input gives no pieces and returns a resolution of 0 by 0.
            string[] parameters = value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            ScreenResolution info = new ScreenResolution();

            foreach (string parameter in parameters)
            {
                // A piece without '=' yields one element, so reading keyValue[1] below throws
                // IndexOutOfRangeException.
                string[] keyValue = parameter.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                // Only the key is trimmed, which lets " Height" after a comma match. int.Parse
                // tolerates surrounding whitespace on the number by default.
                string key = keyValue[0].Trim();
                int pixels = int.Parse(keyValue[1]);

                // Keys are compared case-sensitively against the property names "Width" and
                // "Height". A key that appears twice keeps its last value, and a missing key
                // leaves that dimension at 0.
                switch (key)
                {
                    case nameof(Width):
                        info.Width = pixels;
                        break;

                    case nameof(Height):
                        info.Height = pixels;
                        break;

                    default:
                        // Any other key makes the whole parse fail instead of being ignored.
                        throw new ArgumentOutOfRangeException();
                }
            }

            return info;
        }
    }
}
