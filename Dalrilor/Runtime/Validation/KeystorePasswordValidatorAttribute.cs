/*
 * Treats the validated value as the keystore password. The keystore whose path comes from the
 * property named by PathPropertyName is opened with that password. Validation fails unless the
 * keystore reports that its signatures match.
 */
using Dalrilor.Common.Android;
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;

namespace Dalrilor.Runtime.Validation
{
    /// <summary>
    /// Validates that the signing password matches the signatures in the keystore.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    class KeystorePasswordValidatorAttribute : ValidationAttribute
    {
        public string PathPropertyName { get; set; }

        /// <summary>
        /// True so the base class routes to the context overload, which reads the path from the
        /// object instance.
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
            string keystorePath = (string)validationContext.ObjectType.GetProperty(
                this.PathPropertyName).GetValue(validationContext.ObjectInstance);

            // With no path or no file there is nothing to open, so the password passes.
            if (keystorePath == null || !File.Exists(keystorePath))
            {
                return ValidationResult.Success;
            }

            Keystore keystore = Keystore.Open(keystorePath, (string)value);
            if (!keystore.SignaturesMatch())
            {
                // The password itself is passed as {0} to the error message format.
                return new ValidationResult(string.Format(this.ErrorMessageString, value), new string[] { validationContext.MemberName });
            }

            return ValidationResult.Success;
        }
    }
}
