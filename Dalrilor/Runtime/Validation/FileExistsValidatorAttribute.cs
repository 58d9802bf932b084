/*
 * Checks that the file whose path is held in another property of the same object, named by
 * FullPathProperty, exists on disk. The validated value only gates the check: when it is null, or
 * there is no object instance, validation passes without reading the path.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;

namespace Dalrilor.Runtime.Validation
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    class FileExistsValidatorAttribute : ValidationAttribute
    {
        public string FullPathProperty { get; set; }

        /// <summary>
        /// Returning true makes the base class call the context overload of IsValid, which needs
        /// the object instance to read the path property.
        /// </summary>
        public override bool RequiresValidationContext
        {
            get
            {
                return true;
            }
        }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            if (value == null || validationContext.ObjectInstance == null)
            {
                return ValidationResult.Success;
            }

            string fullPath = (string)validationContext.ObjectType.GetProperty(
                this.FullPathProperty).GetValue(validationContext.ObjectInstance);

            // A null path passes; only a non-null path to a missing file fails, with the path in
            // the message.
            if (fullPath != null && !File.Exists(fullPath))
            {
                return new ValidationResult(string.Format(
                    "The file {0} does not exist", fullPath), new string[] { validationContext.MemberName });
            }

            return ValidationResult.Success;
        }
    }
}
