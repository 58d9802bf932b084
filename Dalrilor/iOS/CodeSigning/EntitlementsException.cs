using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrilor.iOS.CodeSigning
{
    /// <summary>
    /// The exception that is thrown when the entitlements of an app cannot be reconciled with the
    /// provisioning profile it is signed for.
    /// </summary>
    public class EntitlementsException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EntitlementsException"/> class.
        /// </summary>
        /// <param name="message">
        /// The message that describes the error.
        /// </param>
        /// <param name="missingKeys">
        /// The entitlements which the provisioning profile does not grant.
        /// </param>
        public EntitlementsException(string message, IEnumerable<string> missingKeys)
            : base(message)
        {
            this.MissingKeys = missingKeys?.ToArray() ?? Array.Empty<string>();
        }

        /// <summary>
        /// Gets the entitlements which the provisioning profile does not grant.
        /// </summary>
        public IReadOnlyList<string> MissingKeys { get; }
    }
}
