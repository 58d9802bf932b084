using System.Threading;
using System.Threading.Tasks;
using Dalrilor.iOS.Apps;

namespace Dalrilor.iOS.CodeSigning
{
    /// <summary>
    /// Signs iOS application packages.
    /// </summary>
    public interface IIpaSigner
    {
        /// <summary>
        /// Re-signs a package in place: embeds the provisioning profile, seals the resources and
        /// signs the executable and the libraries of the app.
        /// </summary>
        /// <param name="package">
        /// The package to sign; it must be opened for writing.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which allows the operation to be cancelled.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        Task SignAsync(IIpaPackage package, CancellationToken cancellationToken);
    }
}
