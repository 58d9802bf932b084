using Dalrilor.Common.Ocsp;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace Dalrilor.Runtime.Validation
{
    /// <summary>
    /// A validation attribute which determines wheter an Apple iOS developer certificate is valid.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    class CertificateValidatorAttribute : ValidationAttribute
    {
        /// <summary>
        /// The OCSP responder queried for every certificate, regardless of what the certificate
        /// itself lists.
        /// </summary>
        static readonly Uri DefaultOcspUri = new Uri("http://ocsp.apple.com/ocsp03-wwdr01");

        /// <summary>
        /// Gets or sets the name of the property which stores a value indicating whether
        /// to skip the certificate validation.
        /// </summary>
        public string SkipCertificateValidationPropertyName { get; set; }

        /// <summary>
        /// Determines whether the specified value satisfies the requirements for this attribute.
        /// </summary>
        /// <param name="value">
        /// The value to validate.
        /// </param>
        /// <param name="validationContext">
        /// The validation context information.
        /// </param>
        /// 
        /// <returns>
        /// A value indicating whether the provided value satisfies the requirements of this attribute.
        /// </returns>
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // The skip property must be a bool. A null or non-bool value throws on the cast.
            if (this.SkipCertificateValidationPropertyName != null &&
                (bool)validationContext.ObjectType.GetProperty(this.SkipCertificateValidationPropertyName).GetValue(validationContext.ObjectInstance))
            {
                // The caller asked that no certificate validation should be made
                return ValidationResult.Success;
            }

            // Unlike the password validator, null fails here and returns a result without member
            // names.
            if (!(value is X509Certificate2 certificate))
            {
                return new ValidationResult("No certificate was provided.");
            }

            // Every failed check is collected rather than stopping at the first, so the user sees
            // all problems at once.
            var validationResults = new List<ValidationResult>();

            // Check expiration dates, issuer, etc.
            if (certificate.NotAfter < DateTime.Now)
            {
                validationResults.Add(new ValidationResult(
                    $"The certificate {certificate.Subject} expired on {certificate.NotAfter}.",
                    new[] { validationContext.MemberName }));
            }

            if (certificate.NotBefore > DateTime.Now)
            {
                validationResults.Add(new ValidationResult(
                    $"The certificate {certificate.Subject} can only be used after {certificate.NotBefore}.",
                    new[] { validationContext.MemberName }));
            }

            // Exact string comparison against the issuer's distinguished name, so any difference
            // in order or spacing fails.
            if (certificate.Issuer != "CN=Apple Worldwide Developer Relations Certification Authority, OU=Apple Worldwide Developer Relations, O=Apple Inc., C=US")
            {
                validationResults.Add(new ValidationResult(
                    $"The certificate {certificate.Subject} is not an Apple developer certificate",
                    new[] { validationContext.MemberName }));
            }

            if (!certificate.HasPrivateKey)
            {
                validationResults.Add(new ValidationResult(
                    $"The certificate {certificate.Subject} does not contain a private key",
                    new[] { validationContext.MemberName }));
            }

            // The revocation check still runs even after other failures. It blocks synchronously
            // on a network call with no cancellation, and a failed task throws AggregateException.
            bool valid = OcspClient.Verify(certificate, CancellationToken.None, DefaultOcspUri).Result;

            if (!valid)
            {
                validationResults.Add(new ValidationResult(
                    $"The certificate {certificate.Subject} has been revoked",
                    new[] { validationContext.MemberName }));
            }

            if (validationResults.Count > 0)
            {
                // Wraps the individual results so callers can list them. The combined message
                // joins them line by line.
                return new CompositeValidationResult(validationResults, new[] { validationContext.MemberName });
            }

            return ValidationResult.Success;
        }
    }
}
