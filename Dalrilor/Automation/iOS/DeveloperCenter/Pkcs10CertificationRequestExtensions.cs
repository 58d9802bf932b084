using System;
using System.IO;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Utilities.IO.Pem;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    internal static class Pkcs10CertificationRequestExtensions
    {
        /// <summary>
        /// Gets the pem encoded PKCS #10 Certification Request which can be sent to a certificate
        /// authority to request a certificate.
        /// </summary>
        /// <param name="request">
        /// The PKCS #10 Certification Request to encode.
        /// </param>
        /// <returns>
        /// A string which contains the PEM encoded PKCS #10 Certification Request
        /// </returns>
        public static string GetPemEncoded(this Pkcs10CertificationRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            // The label gives the "-----BEGIN CERTIFICATE REQUEST-----" armor around the Base64 of
            // the DER bytes.
            PemObject pemCsr = new PemObject("CERTIFICATE REQUEST", request.GetEncoded());

            StringWriter result = new StringWriter();
            PemWriter pemWriter = new PemWriter(result);
            pemWriter.WriteObject(pemCsr);

            // The PEM text ends with the END line written by PemWriter.
            return result.ToString();
        }
    }
}
