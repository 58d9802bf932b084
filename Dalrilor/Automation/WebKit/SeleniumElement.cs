using Newtonsoft.Json;
using System;

namespace Dalrilor.Automation.WebKit
{
    /// <summary>
    /// Represents a Selenium WebDriver element.
    /// </summary>
    internal class SeleniumElement
    {
        /// <summary>
        /// Gets or sets the GUID of the element.
        /// </summary>
        [JsonProperty("ELEMENT")]
        public string Element { get; set; }

        /// <summary>
        /// Determines whether the specified <see cref="object"/> is equal to this <see cref="SeleniumElement"/>.
        /// </summary>
        /// <param name="obj">
        /// The <see cref="object"/> to compare with this <see cref="SeleniumElement"/>.
        /// </param>
        /// <returns>
        /// A <see cref="bool"/> value indicating whether the specific object
        /// is equal to this value.
        /// </returns>
        public override bool Equals(object obj)
        {
            // The comparison is ordinal, so ids differing only in case are different elements. Two
            // elements with a null id are equal.
            return (obj is SeleniumElement element) && string.Equals(element.Element, this.Element, StringComparison.Ordinal);
        }

        /// <summary>
        /// Gets the hash code of this <see cref="SeleniumElement"/>.
        /// </summary>
        /// <returns>
        /// An <see cref="int"/> value representing the hash code of this <see cref="SeleniumElement"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // A null id hashes to 0, consistent with Equals treating null ids as equal.
            if (this.Element == null)
            {
                return 0;
            }

            // String hash codes are randomized per process in .NET 5, so they are not stable
            // across runs.
            return this.Element.GetHashCode();
        }
    }
}
