using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Dalrilor.Runtime.Validation
{
    /// <summary>
    /// A validation result that represents the result
    /// of multiple ValidationResults.
    /// </summary>
    public class CompositeValidationResult : ValidationResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CompositeValidationResult"/> class.
        /// </summary>
        /// <param name="validationResults">
        /// The validation results which were combined to create a composite
        /// validation result.
        /// </param>
        /// <param name="memberNames">
        /// The member names to which the errors apply.
        /// </param>
        public CompositeValidationResult(IEnumerable<ValidationResult> validationResults, IEnumerable<string> memberNames)
            : base(GetErrorMessage(validationResults), memberNames)
        {
            this.Results = validationResults;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CompositeValidationResult"/> class.
        /// </summary>
        /// <param name="validationResults">
        /// The validation results which were combined to create a composite
        /// validation result.
        /// </param>
        public CompositeValidationResult(IEnumerable<ValidationResult> validationResults)
            : base(GetErrorMessage(validationResults))
        {
            this.Results = validationResults;
        }

        /// <summary>
        /// Gets the validation results which were combined to create a composite
        /// validation result.
        /// </summary>
        public IEnumerable<ValidationResult> Results { get; private set; }

        /// <summary>
        /// Gets the error message for a collection of validation results.
        /// </summary>
        /// <param name="validationResults">
        /// The validation results for which to get an error message.
        /// </param>
        /// <returns>
        /// The error message for the specified collection
        /// of validation results.
        /// </returns>
        public static string GetErrorMessage(IEnumerable<ValidationResult> validationResults)
        {
            // Each message becomes one line. Null messages become empty lines, and an empty input
            // gives an empty string.
            var errors = validationResults
                .Select(x => x.ErrorMessage)
                .ToArray();

            return string.Join(Environment.NewLine, errors);
        }
    }
}
