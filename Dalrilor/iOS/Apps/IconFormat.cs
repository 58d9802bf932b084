/*
 * Splits an app icon file name into its parts (base name, dash name suffix, size, scale
 * multiplier, device suffix after '~', and extension) and rebuilds a file name from them. Parse
 * peels these parts off from the right in that reverse order, and OriginalName and FileName join
 * them again from the left. When the name has no size, Parse fills in a default and marks it
 * implicit, so the rebuilt name leaves the size out again.
 */
namespace Dalrilor.iOS.Apps
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    internal class IconFormat
    {
        public IconFormat()
        {
            // Defaults to 1 so that a name without '@' means a 1x image; Parse overwrites it only
            // when an '@' is present.
            this.Multiplier = 1;
        }

        public bool WidthAndHeightImplicit { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public int Multiplier { get; set; }

        public string Suffix { get; set; }

        public string NameSuffix { get; set; }

        /// <summary>
        /// Pixel height at the image's scale, e.g. Height 83.5 with Multiplier 2 gives 167.
        /// </summary>
        public double ActualHeight => this.Height * this.Multiplier;

        public string Name { get; set; }

        public string Extension { get; set; }

        /// <summary>
        /// Example: Name Icon, NameSuffix null, Width 83.5, Multiplier 2, Suffix ipad and Extension
        /// .png give Icon-83.5@2x~ipad.png.
        /// </summary>
        public string OriginalName
        {
            get
            {
                var originalName = Name ?? "";
                if (NameSuffix != null)
                    originalName += $"-{NameSuffix}";
                // Width is written only when it differs from the default Parse would infer for
                // this name (29 for Small, 57 with no suffix, 512 for iTunesArtwork), so parsing
                // the result yields the same size; Height is never written.
                if (!WidthAndHeightImplicit)
                {
                    if (!(NameSuffix == "Small" && Width == 29 &&
                          Height == 29))
                        if (!(NameSuffix == null && Width == 57 && Height == 57))
                            if (!(Name == "iTunesArtwork" && Height == 512 && Width == 512))
                                originalName += "-" + Width.ToString(CultureInfo.InvariantCulture);
                }

                if (Multiplier > 1)
                    originalName += $"@{Multiplier}x";
                if (Suffix != null)
                    originalName += $"~{Suffix}";
                if (Extension != null)
                    originalName += Extension;
                return originalName;
            }
        }

        public string FileName
        {
            get
            {
                var fileName = OriginalName;
                if (Extension == null)
                    fileName += ".png";
                return fileName;
            }
        }

        public static IconFormat Parse(string fileName)
        {
            var iconFormat = new IconFormat { Extension = Path.GetExtension(fileName) };
            if (string.IsNullOrWhiteSpace(iconFormat.Extension))
                iconFormat.Extension = null;
            var name = Path.GetFileNameWithoutExtension(fileName);
            // In a name without an extension, such as Icon-83.5, the digits after the last '.' are
            // part of a fractional size.
            if (iconFormat.Extension != null && iconFormat.Extension.Skip(1).All(char.IsDigit))
            {
                iconFormat.Extension = null;
                name = Path.GetFileName(fileName);
            }

            // The > 0 tests mean a '~' or '@' at index 0 is not taken as a separator. Everything
            // after the first '~' becomes Suffix and is cut off before '@' is searched for, so an
            // '@' inside the suffix is ignored.
            if (name.IndexOf('~') > 0)
            {
                iconFormat.Suffix = name.Substring(name.IndexOf('~') + 1);
                name = name.Substring(0, name.IndexOf('~'));
            }
            if (name.IndexOf('@') > 0)
            {
                // Only the one character after '@' is read, so '@2x' gives 2; int.Parse throws
                // FormatException if that character is not a digit.
                iconFormat.Multiplier = int.Parse(name.Substring(name.IndexOf('@') + 1, 1));
                name = name.Substring(0, name.IndexOf('@'));
            }
            var segments = name.Split('-');
            var lastSegment = segments[segments.Length - 1];
            var size = string.Empty;
            // The last dash segment is treated as a size only if it is all digits, '.' or 'x', so
            // fractional sizes such as 83.5 are sizes too.
            if (lastSegment.All(c => char.IsDigit(c) || (c == 'x') || (c == '.')))
            {
                size = lastSegment;
                name = name.Substring(0, name.Length - lastSegment.Length - 1);
            }

            var dashIndex = name.LastIndexOf('-');
            string nameSuffix = null;
            if (dashIndex > 0)
            {
                nameSuffix = name.Substring(dashIndex + 1);
                name = name.Substring(0, dashIndex);
            }

            iconFormat.NameSuffix = nameSuffix;
            // When the name has no size, the default is chosen by name first, then by suffix, and
            // is otherwise 57; each case is marked implicit so that OriginalName omits it again.
            if (string.IsNullOrEmpty(size))
            {
                if (string.Equals("iTunesArtwork", name, StringComparison.OrdinalIgnoreCase))
                {
                    iconFormat.Width = iconFormat.Height = 512;
                    iconFormat.WidthAndHeightImplicit = true;
                }
                else if (string.Equals("Small", nameSuffix, StringComparison.OrdinalIgnoreCase))
                {
                    iconFormat.Width = iconFormat.Height = 29;
                    iconFormat.WidthAndHeightImplicit = true;
                }
                else
                {
                    iconFormat.Width = iconFormat.Height = 57;
                    iconFormat.WidthAndHeightImplicit = true;
                }
            }
            else if (size.Contains("x"))
            {
                // A WxH size sets the two sides separately, e.g. 60x40 gives Width 60 and Height
                // 40; InvariantCulture keeps '.' as the decimal point whatever the current
                // culture.
                var sizeParts = size.Split('x');
                iconFormat.Width = double.Parse(sizeParts[0], CultureInfo.InvariantCulture);
                iconFormat.Height = double.Parse(sizeParts[1], CultureInfo.InvariantCulture);
            }
            else
                iconFormat.Width = iconFormat.Height = double.Parse(size, CultureInfo.InvariantCulture);
            iconFormat.Name = name;
            return iconFormat;
        }

        /// <summary>
        /// Returns the rebuilt file name, including the .png that FileName adds when there is no
        /// extension.
        /// </summary>
        public override string ToString()
        {
            return FileName;
        }

        /// <summary>
        /// Copies each member; all of them are numbers, bools or immutable strings, so the copy shares
        /// no mutable state with the original.
        /// </summary>
        public IconFormat Copy()
        {
            return new IconFormat
            {
                Extension = Extension,
                Height = Height,
                Width = Width,
                Multiplier = Multiplier,
                Name = Name,
                Suffix = Suffix,
                NameSuffix = NameSuffix,
                WidthAndHeightImplicit = WidthAndHeightImplicit
            };
        }
    }
}
