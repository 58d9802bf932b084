// Stands in for the remote licence server that Dalrilor.Common.Licensing.LicenseClient asks for a
// licence. That server can't be had, and this stand-in issues none: it refuses every request.
using System.Threading.Tasks;

namespace LicenseServer
{
    /// <summary>
    /// The licence server's answer to a licence request.
    /// </summary>
    public class LicenseResponse
    {
        /// <summary>
        /// Gets or sets a value indicating whether a licence was issued.
        /// </summary>
        public bool Issued { get; set; }

        /// <summary>
        /// Gets or sets the text of the licence file, when one was issued.
        /// </summary>
        public string License { get; set; }

        /// <summary>
        /// Gets or sets the reason a licence was not issued.
        /// </summary>
        public string Message { get; set; }
    }

    /// <summary>
    /// The licence server.
    /// </summary>
    public class LicenseService
    {
        /// <summary>
        /// Asks for a licence for a machine. This stand-in refuses every request.
        /// </summary>
        /// <param name="machineId">The identifier of the machine.</param>
        /// <returns>The refusal.</returns>
        public Task<LicenseResponse> RequestLicense(string machineId)
        {
            return Task.FromResult(new LicenseResponse()
            {
                Issued = false,
                Message = $"The license server refused to issue a license for machine {machineId}: no license server is available.",
            });
        }
    }
}
