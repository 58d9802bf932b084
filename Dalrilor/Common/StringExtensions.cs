using System;
using System.Globalization;
using System.Linq;

namespace Dalrilor.Common
{
    /// <summary>
    /// Provides extension methods for the <see cref="string"/> type.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Writes each word with a capital first letter and the rest in lower case, and joins the
        /// words; e.g. <c>OCTOBER</c> becomes <c>October</c> and <c>device name</c> becomes <c>DeviceName</c>.
        /// </summary>
        /// <param name="value">
        /// The text to convert.
        /// </param>
        /// <returns>
        /// The text in Pascal case; <see langword="null"/> for <see langword="null"/>.
        /// </returns>
        public static string ToPascalCase(this string value)
        {
            if (value == null)
            {
                return null;
            }

            var words = value.Split(new[] { ' ', '_', '-', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            return string.Concat(words.Select(w => char.ToUpper(w[0], CultureInfo.InvariantCulture) + w.Substring(1).ToLower(CultureInfo.InvariantCulture)));
        }
    }
}
