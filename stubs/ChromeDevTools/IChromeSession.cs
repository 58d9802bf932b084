// Stand-in for MasterDevs.ChromeDevTools (not served by NuGet here): the session contract the
// project's debugger sessions implement. Written from the project's callers only.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MasterDevs.ChromeDevTools
{
    /// <summary>
    /// A DevTools session that sends commands and delivers events to subscribers.
    /// </summary>
    public interface IChromeSession
    {
        /// <summary>
        /// Sends a command with its parameters and returns the reply.
        /// </summary>
        /// <typeparam name="T">
        /// The command class.
        /// </typeparam>
        Task<ICommandResponse> SendAsync<T>(T parameter, CancellationToken cancellationToken = default);

        /// <summary>
        /// Runs <paramref name="handler"/> with the parameters of every event of type T.
        /// </summary>
        void Subscribe<T>(Action<T> handler) where T : class;
    }
}
