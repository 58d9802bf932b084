/*
 * Validates each item of a collection against the data annotations on the item's own type. All
 * item failures are reported together as one composite result on the collection's member.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Dalrilor.Runtime.Validation
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ObjectCollectionValidatorAttribute : ValidationAttribute
    {
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            if (validationContext == null)
            {
                throw new ArgumentNullException(nameof(validationContext));
            }

            ICollection collection = value as ICollection;
            // A value that is only an IEnumerable, and not an ICollection, passes here without any
            // check.
            if (collection == null)
            {
                return ValidationResult.Success;
            }

            var validationResults = new List<ValidationResult>();
            // Results from every item accumulate in one list, so one item's failure doesn't stop
            // the others being checked. A null item makes the ValidationContext constructor throw.
            foreach (var item in collection)
            {
                ValidationContext context = new ValidationContext(item, null, null);
                // The final true argument validates all properties, not only Required ones.
                Validator.TryValidateObject(item, context, validationResults, true);
            }

            if (validationResults.Count != 0)
            {
                return new CompositeValidationResult(validationResults, new string[] { validationContext.MemberName });
            }

            return ValidationResult.Success;
        }
    }
}
