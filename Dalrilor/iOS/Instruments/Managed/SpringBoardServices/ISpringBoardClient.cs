using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.iOS.Instruments.Managed.SpringBoardServices
{
    /// <summary>
    /// A client that is used to connect to the SpringBoard service on iOS. Use the <see cref="SpringBoardClient"/> class
    /// to obtain an instance of this interface.
    /// </summary>
    public interface ISpringBoardClient : IDisposable
    {
        /// <summary>
        /// Get the current interface orientation of the device.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the asynchronous connection.
        /// </param>
        /// <returns>
        /// A <see cref="Task{TResult}" /> which will return the currently active interface orientation, where:
        /// 0 - unknown
        /// 1 - Portrait
        /// 2 - Portrait upside down
        /// 3 - Landscape right
        /// 4 - Landscape left
        /// </returns>
        Task<SpringBoardServicesInterfaceOrientation> GetInterfaceOrientation(CancellationToken cancellationToken);
    }
}
