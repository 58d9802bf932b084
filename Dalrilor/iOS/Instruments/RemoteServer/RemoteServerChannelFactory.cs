/*
 * Abstract factory that creates a channel of type T bound to a dispatcher and a channel code.
 */
namespace Dalrilor.iOS.Instruments.RemoteServer
{
    public abstract class RemoteServerChannelFactory<T> where T : RemoteServerChannel
    {
        public abstract T Create(RemoteServerDispatcher dispatcher, uint channelCode);
    }
}
