using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Devices.iOS.XcuiTest
{
    /// <summary>
    /// Records the user's interactions with an app through the test manager.
    /// </summary>
    public interface IXcuiTestRecordingClient : IDisposable
    {
        /// <summary>
        /// Records the process <paramref name="processId"/>, passing each recorded event to
        /// <paramref name="messageHandler"/> until it returns <see langword="false"/>.
        /// </summary>
        Task Record(Guid identifier, string client, string path, int protocolVersion, int processId, Action onReady, Func<object, bool> messageHandler, CancellationToken cancellationToken);
    }
}
