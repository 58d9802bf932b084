using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Dalrilor.Runtime.Validation
{
    /// <summary>
    /// A validator attribute which validates the private key password of an Apple iOS developer certificate.
    /// </summary>
    public class CertificatePasswordValidatorAttribute : ValidationAttribute
    {
        /// <summary>
        /// Gets or sets the name of the property which contains the path to the certificate to validate.
        /// </summary>
        public string CertificatePathPropertyName { get; set; }

        /// <summary>
        /// Determines whether the specified value satisfies the requirements for this attribute.
        /// </summary>
        /// <param name="value">
        /// The value to validate.
        /// </param>
        /// <param name="validationContext">
        /// The validation context.
        /// </param>
        /// <returns>
        /// A value indicating whether the provided value satisfies the requirements of this attribute.
        /// </returns>
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            if (validationContext == null)
            {
                throw new ArgumentNullException(nameof(validationContext));
            }

            // Anything other than a string, including null, passes, because there is nothing to
            // test.
            if (!(value is string stringValue))
            {
                // A null value might be valid if the password is optional,
                // but we can't validate in this case.
                return ValidationResult.Success;
            }

            // The property is looked up on the declared object type. A wrong
            // CertificatePathPropertyName leaves this null and throws on the next line.
            PropertyInfo certificateProperty = validationContext.ObjectType.GetTypeInfo().GetProperty(this.CertificatePathPropertyName);
            string certificatePath = (string)certificateProperty.GetValue(validationContext.ObjectInstance);

            // A path that is missing or unreadable passes here. The password is only checked once
            // a certificate file exists.
            if (certificatePath == null || !File.Exists(certificatePath))
            {
                // If no certificate is set, we can't validate the password.
                return ValidationResult.Success;
            }

            // Verify that the provided password matches the certificate.
            try
            {
                // Loading with the password is the check itself. A wrong password surfaces as
                // CryptographicException, and the certificate is discarded.
                X509Certificate2 certificate = new X509Certificate2(certificatePath, stringValue);
            }
            catch (CryptographicException)
            {
                return new ValidationResult(
                    string.Format(this.ErrorMessageString, validationContext.DisplayName),
                    new string[] { validationContext.MemberName });
            }

            return ValidationResult.Success;
        }
    }
}
