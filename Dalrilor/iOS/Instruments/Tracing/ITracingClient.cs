using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.iOS.Instruments.Tracing
{
    /// <summary>
    /// A client that is used to connect to the tracing service on iOS.
    /// </summary>
    public interface ITracingClient : IDisposable
    {
        /// <summary>
        /// Capture system-wide activity for a limited time.
        /// </summary>
        /// <param name="interactive">
        /// A value indicating whether the client can interactively setup parameters. This parameter
        /// can be used to ask the user whether they want to accept a dialog which requests to start
        /// creating a new .trace file, or accept a dialog that informs the user about an upcoming iOS reboot.
        /// </param>
        /// <param name="callback">
        /// A delegate which is called whenever a new <see cref="Measurement"/> arrives.
        /// </param>
        /// <param name="cancellationToken">
        /// The cancellation token, which can be used to cancel the asynchronous tracing.
        /// </param>
        /// <returns>
        /// A <see cref="Task{TResult}" /> returning a <see cref="Trace"/> instance containing the results of the trace.
        /// </returns>
        Task<Trace> CaptureTrace(bool interactive, Func<Trace, Measurement, bool> callback, CancellationToken cancellationToken);

        /// <summary>
        /// Connect to the tracing service.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the asynchronous connection.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        Task Connect(CancellationToken cancellationToken);

        /// <summary>
        /// Connect to the tracing service.
        /// </summary>
        /// <param name="enableCompression">
        /// A value indicating whether compression of the responses should be enabled. If compression is disabled,
        /// data is sent in plain text, but which means that compatibility with the 'ideviceinstruments' tool is
        /// ensured.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the asynchronous connection.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        Task Connect(bool enableCompression, CancellationToken cancellationToken);
    }
}
