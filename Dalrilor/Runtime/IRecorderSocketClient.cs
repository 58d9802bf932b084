/*
 * Registers and releases IRecorderClient instances asynchronously, and is disposable, so its owner
 * must dispose it when finished.
 */
using System;
using System.Threading.Tasks;

namespace Dalrilor.Runtime
{
    public interface IRecorderSocketClient : IDisposable
    {
        Task RegisterRecorderClient(IRecorderClient client);
        Task ReleaseRecorderClient(IRecorderClient client);
    }
}
