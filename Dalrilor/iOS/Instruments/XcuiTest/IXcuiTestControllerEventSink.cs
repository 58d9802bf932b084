using Dalrilor.iOS.Instruments.Channels.XCTestManagerIDEInterface;

namespace Dalrilor.iOS.Instruments.XcuiTest
{
    /// <summary>
    /// The event sink for the event which are coming from 
    /// <para>
    /// A ios device to the <see cref="XCTestManagerDaemonControlInterface"/> channel.
    /// </para>
    /// </summary>
    public interface IXcuiTestControllerEventSink
    {
        /// <summary>
        /// Only debug messages arrive through the controller channel.
        /// </summary>
        void DebugMessageReceived(object sender, DebugMessageEventArgs e);
    }
}
