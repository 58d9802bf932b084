/*
 * Validates a nested object and wraps its failures in one composite result on the member. An
 * ActiveDataObject supplies its own results through GetValidationResults; any other object is
 * checked against the data annotations of its type, with all properties included. A null value
 * passes before the context is even checked.
 */
using Dalrilor.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Dalrilor.Runtime.Validation
{
    public class ObjectValidatorAttribute : ValidationAttribute
    {
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            if (value == null)
            {
                return ValidationResult.Success;
            }

            if (validationContext == null)
            {
                throw new ArgumentNullException(nameof(validationContext));
            }

            // ActiveDataObject instances are not run through Validator; only what
            // GetValidationResults returns counts.
            if (value is ActiveDataObject activeDataObject)
            {
                IReadOnlyList<ValidationResult> result = activeDataObject.GetValidationResults();

                if (result.Count != 0)
                {
                    return new CompositeValidationResult(result, new string[] { validationContext.MemberName });
                }
            }
            else
            {
                List<ValidationResult> validationResults = new List<ValidationResult>();
                ValidationContext context = new ValidationContext(value, null, null);
                // The fresh context has no service provider or items, and true makes all
                // properties validate, not just Required ones.
                Validator.TryValidateObject(value, context, validationResults, true);

                if (validationResults.Count != 0)
                {
                    return new CompositeValidationResult(validationResults, new string[] { validationContext.MemberName });
                }
            }

            return ValidationResult.Success;
        }
    }
}
