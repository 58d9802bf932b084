using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Dalrilor.Common
{
    /// <summary>
    /// Compares validation results by value: two results are equal when they carry the same error
    /// message for the same members.
    /// </summary>
    public sealed class ValidationResultEqualityComparer : IEqualityComparer<ValidationResult>
    {
        /// <summary>
        /// Gets the single instance of the comparer.
        /// </summary>
        public static ValidationResultEqualityComparer Instance { get; } = new ValidationResultEqualityComparer();

        /// <inheritdoc/>
        public bool Equals(ValidationResult x, ValidationResult y)
        {
            if (x == null || y == null)
            {
                return ReferenceEquals(x, y);
            }

            return x.ErrorMessage == y.ErrorMessage && x.MemberNames.SequenceEqual(y.MemberNames);
        }

        /// <inheritdoc/>
        public int GetHashCode(ValidationResult obj)
        {
            return obj?.ErrorMessage == null ? 0 : StringComparer.Ordinal.GetHashCode(obj.ErrorMessage);
        }
    }
}
