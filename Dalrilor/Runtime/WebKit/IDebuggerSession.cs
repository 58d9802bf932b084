using MasterDevs.ChromeDevTools;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Runtime.WebKit
{
    /// <summary>
    /// A devtools session to a web page that adds connection handling and event reading.
    /// </summary>
    public interface IDebuggerSession : IChromeSession, IDisposable
    {
        /// <summary>
        /// Check this before sending commands.
        /// </summary>
        bool Connected { get; }

        /// <summary>
        /// Opens the connection.
        /// </summary>
        Task Connect(CancellationToken cancellationToken);

        /// <summary>
        /// Connects to a debugging session over a specified session ID.
        /// </summary>
        /// <param name="sessionId">
        /// The session ID.
        /// </param>
        Task Connect(string sessionId, CancellationToken cancellationToken);
        /// <summary>
        /// Ends the current debugging session.
        /// </summary>
        Task CloseSession();
        /// <summary>
        /// Lists session IDs that Connect(string, CancellationToken) accepts.
        /// </summary>
        Task<string[]> GetSessions();

        /// <summary>
        /// Reads the next event from the chrome session.
        /// </summary>
        /// <typeparam name="T">
        /// The type of event.
        /// </typeparam>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that allows the user to abort the operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> that returns the next event of the specified type.
        /// </returns>
        Task<Event<T>> ReadEventAsync<T>(CancellationToken cancellationToken);

        /// <summary>
        /// Removes all event subscriptions for events of type T.
        /// </summary>
        void ClearSubscriptions<T>() where T : class;
    }
}
