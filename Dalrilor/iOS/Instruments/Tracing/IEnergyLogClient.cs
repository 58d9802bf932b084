using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.iOS.Instruments.Tracing
{
    /// <summary>
    /// A client that is used to connect to the energy log service.
    /// </summary>
    public interface IEnergyLogClient : IDisposable
    {
        /// <summary>
        /// Connect to the energy log service.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the asynchronous connection.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        Task Connect(CancellationToken cancellationToken);

        /// <summary>
        /// Capture the energy log.
        /// </summary>
        /// <param name="processMeasurement">
        /// A delegate which is called for every measurement that is received by the client.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the asynchronous operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task" /> which represents the asynchronous operation.
        /// </returns>
        Task CaptureEnergyLog(Func<PowerMeasurement, bool> processMeasurement, CancellationToken cancellationToken);
    }
}
