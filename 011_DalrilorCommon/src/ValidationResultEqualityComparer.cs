using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Dalrilor.Common
{
    /// <summary>
    /// Compares validation results by their error message and member names, so that a result
    /// found again in a later validation run counts as the same result.
    /// </summary>
    public class ValidationResultEqualityComparer : IEqualityComparer<ValidationResult>
    {
        /// <summary>
        /// Gets the shared instance.
        /// </summary>
        public static ValidationResultEqualityComparer Instance { get; } = new ValidationResultEqualityComparer();

        /// <inheritdoc/>
        public bool Equals(ValidationResult x, ValidationResult y)
        {
            if (x == null || y == null)
            {
                return x == y;
            }

            return x.ErrorMessage == y.ErrorMessage && x.MemberNames.SequenceEqual(y.MemberNames);
        }

        /// <inheritdoc/>
        public int GetHashCode(ValidationResult obj)
        {
            return obj?.ErrorMessage?.GetHashCode() ?? 0;
        }
    }
}
