using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Devices.iOS.Instruments
{
    /// <summary>
    /// The assets service of instruments, which serves the resources of an app being automated.
    /// </summary>
    public class AssetsChannel : Channel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AssetsChannel"/> class.
        /// </summary>
        public AssetsChannel(IDispatcher dispatcher, int channelIndex)
            : base(dispatcher, channelIndex)
        {
        }

        /// <summary>
        /// Starts the asset server for the app at <paramref name="bundlePath"/>.
        /// </summary>
        public Task StartServerForApplication(string bundlePath, CancellationToken cancellationToken)
        {
            return this.InvokeMethod("startServerForApplicationAtPath:", cancellationToken, bundlePath);
        }
    }
}
