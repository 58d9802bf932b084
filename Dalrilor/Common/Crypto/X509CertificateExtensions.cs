/*
 * Rewrites every "userId=" label in a certificate's subject to the dotted OID form
 * "OID.0.9.2342.19200300.100.1.1=" and leaves the rest of the subject unchanged. The replacement
 * is ordinal and case-sensitive, so "UserId=" is not touched. A null certificate throws, and a
 * null subject is returned as null.
 */
namespace Dalrilor.Common.Crypto
{
    using System;
    using System.Security.Cryptography.X509Certificates;

    public static class X509CertificateExtensions
    {
        public static string GetNormalizedSubject(this X509Certificate certificate)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException(nameof(certificate));
            }

            string subject = certificate.Subject;
            if (subject != null)
            {
                subject = subject.Replace("userId=", "OID.0.9.2342.19200300.100.1.1=");
            }

            return subject;
        }
    }
}
