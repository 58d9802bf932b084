using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Security;

namespace Dalrilor.Common.Ocsp
{
    /// <summary>
    /// Asks an OCSP responder whether a certificate has been revoked.
    /// </summary>
    public static class OcspClient
    {
        /// <summary>
        /// Verifies that a certificate has not been revoked.
        /// </summary>
        /// <param name="certificate">
        /// The certificate to verify. Its issuer must be in the certificate stores of this machine.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel the request.
        /// </param>
        /// <param name="responderUri">
        /// The address of the OCSP responder.
        /// </param>
        /// <returns>
        /// <see langword="false"/> if the responder reports the certificate as revoked or unknown;
        /// otherwise, <see langword="true"/>.
        /// </returns>
        public static async Task<bool> Verify(X509Certificate2 certificate, CancellationToken cancellationToken, Uri responderUri)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException(nameof(certificate));
            }

            if (responderUri == null)
            {
                throw new ArgumentNullException(nameof(responderUri));
            }

            X509Certificate2 issuer;

            using (var chain = new X509Chain())
            {
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                chain.Build(certificate);
                issuer = chain.ChainElements.Count > 1 ? chain.ChainElements[1].Certificate : null;
            }

            if (issuer == null)
            {
                throw new InvalidOperationException($"The issuer of the certificate {certificate.Subject} is not known, so its revocation status cannot be requested.");
            }

            var id = new CertificateID(CertificateID.HashSha1, DotNetUtilities.FromX509Certificate(issuer), new Org.BouncyCastle.Math.BigInteger(1, certificate.GetSerialNumber().Reverse().ToArray()));
            var generator = new OcspReqGenerator();
            generator.AddRequest(id);
            var request = generator.Generate();

            using (var client = new HttpClient())
            using (var content = new ByteArrayContent(request.GetEncoded()))
            {
                content.Headers.ContentType = new MediaTypeHeaderValue("application/ocsp-request");

                using (var response = await client.PostAsync(responderUri, content, cancellationToken).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    var ocspResponse = new OcspResp(await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false));

                    if (ocspResponse.Status != OcspRespStatus.Successful)
                    {
                        throw new InvalidOperationException($"The OCSP responder {responderUri} answered with status {ocspResponse.Status}.");
                    }

                    var basic = (BasicOcspResp)ocspResponse.GetResponseObject();
                    var single = basic.Responses.FirstOrDefault(r => r.GetCertID().Equals(id));

                    // A null status means the certificate is good.
                    return single != null && single.GetCertStatus() == null;
                }
            }
        }
    }
}
