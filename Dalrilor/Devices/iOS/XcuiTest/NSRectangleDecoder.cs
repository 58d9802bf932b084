using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Dalrilor.Devices.iOS.Webkit;

namespace Dalrilor.Devices.iOS.XcuiTest
{
    public class NSRectangleDecoder : IMapperConverter
    {
        /// <summary>
        /// The regex is built from the constants below. Static field initializers run in textual
        /// order, but const values are substituted at compile time, so declaring the constants
        /// after this field is fine.
        /// </summary>
        private static readonly Regex DecodeRegex = new Regex(RectangleRegex, RegexOptions.Compiled);
        
        /// <summary>
        /// Accepts forms such as "-inf", "12.5", "3." and "1e+02". The exponent must have exactly
        /// two digits.
        /// </summary>
        private const string NumberRegex = "(-)?(inf|[0-9]*(\\.[0-9]*)?)(e[+|-][0-9][0-9])?";
        /// <summary>
        /// The expected shape is "{{x, y}, {width, height}}", for example "{{0, 20}, {375, 647}}",
        /// which gives x=0, y=20, width=375, height=647.
        /// </summary>
        private const string RectangleRegex = "^{{(?<x>" + NumberRegex + "), (?<y>" + NumberRegex +
                                              ")}, {(?<width>" + NumberRegex +
                                              "), (?<height>" + NumberRegex + ")}}$";

        /// <summary>
        /// Decodes an archived <see cref="RectangleF"/> object.
        /// </summary>
        /// <param name="values">
        /// A <see cref="Dictionary{TKey,TValue}"/> representing the <see cref="RectangleF"/>.
        /// </param>
        public static RectangleF Decode(Dictionary<string, object> values)
        {
            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            // This decoder handles the representation for NSRectange objects on x86_64
            // architectures.
            if (!values.ContainsKey("NS.special") || !(values["NS.special"] is int) || (int)values["NS.special"] != 3 ||
                !values.ContainsKey("NS.rectval") || !(values["NS.rectval"] is string))
            {
                throw new InvalidDataException();
            }

            return Decode((string)values["NS.rectval"]);
        }

        /// <summary>
        /// Decodes the string representation of an <see cref="RectangleF"/>.
        /// </summary>
        /// <param name="rectVal">
        /// The string representation of the <see cref="RectangleF"/>.
        /// </param>
        public static RectangleF Decode(string rectVal)
        {
            if (rectVal == null)
            {
                throw new ArgumentNullException(nameof(rectVal));
            }

            Match match = DecodeRegex.Match(rectVal);

            if (!match.Success)
            {
                throw new InvalidDataException("'" + rectVal + "' is not a valid representation of a rectangle");
            }

            float x = Parse(match.Groups["x"].Value);
            float y = Parse(match.Groups["y"].Value);
            float width = Parse(match.Groups["width"].Value);
            float height = Parse(match.Groups["height"].Value);

            return new RectangleF(x, y, width, height);
        }

        /// <inheritdoc/>
        public object Convert(Dictionary<string, object> value)
        {
            return NSRectangleDecoder.Decode(value);
        }

        private static float Parse(string value)
        {
            // The literals "inf" and "-inf" are handled here. Other values are passed on to float.Parse.
            if (value == "inf")
            {
                return float.PositiveInfinity;
            }
            else if (value == "-inf")
            {
                return float.NegativeInfinity;
            }
            else
            {
                // The invariant culture makes '.' the decimal separator whatever the machine's
                // locale is.
                return float.Parse(value, CultureInfo.InvariantCulture);
            }
        }
    }
}
