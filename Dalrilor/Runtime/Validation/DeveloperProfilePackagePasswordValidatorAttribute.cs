/*
 * Validates a password by trying to open the developer profile package whose file path is read, by
 * reflection, from the property named by PackageFileNamePropertyName. A CryptographicException
 * while reading the package identities is reported as a failure on the validated member. Every
 * other case passes, including a null password, no object instance and a missing package file.
 */
using Dalrilor.iOS.Apps;
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Security.Cryptography;

namespace Dalrilor.Runtime.Validation
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    class DeveloperProfilePackagePasswordValidatorAttribute : ValidationAttribute
    {
        public string PackageFileNamePropertyName { get; set; }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            string password = value as string;

            if (validationContext.ObjectInstance == null)
            {
                return ValidationResult.Success;
            }

            if (password == null)
            {
                return ValidationResult.Success;
            }

            // The name must match a public string property on the validated object's type.
            string packageFileName = (string)validationContext.ObjectType.GetProperty(
                this.PackageFileNamePropertyName).GetValue(validationContext.ObjectInstance);

            if (packageFileName == null || !File.Exists(packageFileName))
            {
                return ValidationResult.Success;
            }

            using (Stream file = File.OpenRead(packageFileName))
            {
                DeveloperProfilePackage package = new DeveloperProfilePackage(file, password);

                try
                {
                    // Reading Identities is what makes a wrong password surface as a
                    // CryptographicException; the value itself is discarded.
                    _ = package.Identities;
                }
                catch (CryptographicException)
                {
                    // ErrorMessageString is built by the base attribute from its ErrorMessage or
                    // resource settings.
                    return new ValidationResult(ErrorMessageString, new string[] { validationContext.MemberName });
                }
            }

            return ValidationResult.Success;
        }
    }
}
