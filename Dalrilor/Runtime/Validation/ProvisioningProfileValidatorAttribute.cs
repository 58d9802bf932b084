/*
 * Checks that the validated provisioning profile allows the certificate read from the property
 * named by CertificatePropertyName, by comparing thumbprints with the profile's developer
 * certificates. A boolean property named by SkipProvisioningProfileValidationPropertyName can turn
 * the whole check off. Checks run in this order: skip flag, object instance, missing certificate,
 * missing profile, then thumbprint match.
 */
using Dalrilor.iOS.Apps;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Dalrilor.Runtime.Validation
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    class ProvisioningProfileValidatorAttribute : ValidationAttribute
    {
        public string CertificatePropertyName { get; set; }

        public string SkipProvisioningProfileValidationPropertyName { get; set; }
    
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // The skip property is read and cast to bool before the null instance check below, so
            // it must be a non-null bool property on the object type.
            if (this.SkipProvisioningProfileValidationPropertyName != null && 
                (bool)validationContext.ObjectType.GetProperty(this.SkipProvisioningProfileValidationPropertyName).GetValue(validationContext.ObjectInstance))
            {
                return ValidationResult.Success;
            }

            IProvisioningProfile profile = value as IProvisioningProfile;

            if (validationContext.ObjectInstance == null)
            {
                return ValidationResult.Success;
            }

            var certificateProperty = validationContext.ObjectType.GetProperty(this.CertificatePropertyName);

            var certificate = (System.Security.Cryptography.X509Certificates.X509Certificate2)certificateProperty.GetValue(
                validationContext.ObjectInstance);

            if (certificate == null)
            {
                // This failure and the one for a missing profile carry no member names, unlike the
                // thumbprint mismatch, so they are not tied to the validated member.
                return new ValidationResult("The developer package does not contain a valid developer profile identity.");
            }

            // A value that isn't an IProvisioningProfile is treated as null here, and the message
            // names the certificate by its friendly name.
            if (profile == null)
            {
                return new ValidationResult("The developer package does not contain a valid provisioning profile for identity " + certificate.FriendlyName + ".");
            }

            if (certificate != null)
            {
                // The certificate is allowed if any entry in DeveloperCertificates has an equal
                // thumbprint string; the error message names the profile by its Uuid.
                if (!profile.DeveloperCertificates.Any(c => c.Thumbprint == certificate.Thumbprint))
                {
                    return new ValidationResult(string.Format("The provisioning profile {0} does not allow applications signed by this certificate to run.", profile.Uuid), new string[] { validationContext.MemberName });
                }
            }

            return ValidationResult.Success;
        }
    }
}
