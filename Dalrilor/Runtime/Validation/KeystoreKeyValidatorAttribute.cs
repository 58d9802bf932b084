/*
 * Opens the Android keystore whose path is read from the property named by PathPropertyName.
 * Validation fails when the validated value, cast to a string, is not a key of the keystore's
 * private keys. The path is read without a null check on the object instance.
 */
using Dalrilor.Common.Android;
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;

namespace Dalrilor.Runtime.Validation
{
    /// <summary>
    /// Validates that a key exists in an Android Keystore.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    class KeystoreKeyValidatorAttribute : ValidationAttribute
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

            // A null path, or one that names no file, passes without opening anything.
            if (keystorePath == null || !File.Exists(keystorePath))
            {
                return ValidationResult.Success;
            }

            // The keystore is opened with a null password.
            Keystore keystore = Keystore.Open(keystorePath, null);
            if (!keystore.PrivateKeys.ContainsKey((string)value))
            {
                // The error message format receives the validated value as its {0} argument.
                return new ValidationResult(string.Format(this.ErrorMessageString, value), new string[] { validationContext.MemberName });
            }

            return ValidationResult.Success;
        }
    }
}
