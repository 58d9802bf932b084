using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Dalrilor.iOS.Instruments.Archives;
using Dalrilor.Devices.iOS.Instruments;

namespace Dalrilor.iOS.Instruments.Channels.ApplicationListing
{
    using System.Linq;

    /// <summary>
    /// A channel which lists the applications which are installed on the device.
    /// </summary>
    public class ApplicationListingChannel : Channel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationListingChannel"/> class.
        /// </summary>
        /// <param name="dispatcher">The <see cref="RemoteServerDispatcher"/> which manages this channel.</param>
        /// <param name="channelId">The ID of this channel.</param>
        /// <param name="logger">A logger.</param>
        public ApplicationListingChannel(IDispatcher dispatcher, int channelIndex)
            : base(dispatcher, channelIndex)
        {
        }

        /// <summary>
        /// Gets a list of installed applications.
        /// </summary>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>A list of installed applications.</returns>
        public virtual async Task<List<App>> InstalledApplications(CancellationToken cancellationToken)
        {
            // The empty filter dictionary and the "everything" token are sent as the two selector
            // arguments, in that order; the reply is cast as a collection of dictionaries, so any
            // other reply shape throws InvalidCastException.
            var result = await this.Invoke("installedApplicationsMatching:registerUpdateToken:", new object[] { new InstrumentsDictionary(), "everything" }, cancellationToken).ConfigureAwait(false);
            // Each element becomes one App; a non-dictionary element throws, and an empty reply
            // yields an empty list.
            return ((Collection<object>)result).Select(o => new App((Dictionary<string, object>)o)).ToList();
        }

        /// <inheritdoc />
    }
}
