using System;
using System.Threading.Tasks;
using LicenseServer;

namespace Dalrilor.Common.Licensing
{
    /// <summary>
    /// Asks the licence server for a licence.
    /// </summary>
    public class LicenseClient
    {
        /// <summary>
        /// Asks the licence server to issue a licence for the machine in the request.
        /// </summary>
        /// <param name="request">The licence request.</param>
        /// <returns>The text of the licence file the server issued.</returns>
        /// <exception cref="LicenseException">The server refused to issue a licence.</exception>
        public async Task<string> GenerateLicense(LicenseRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            LicenseResponse response = await new LicenseService().RequestLicense(request.MachineId).ConfigureAwait(false);

            if (!response.Issued)
            {
                throw new LicenseException(response.Message);
            }

            return response.License;
        }
    }
}
