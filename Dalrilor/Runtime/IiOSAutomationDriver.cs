using Dalrilor.Runtime.Performance;

using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// An automation driver for iOS devices.
    /// </summary>
    public interface IiOSAutomationDriver : IAutomationDriver, IPerformanceDataSource
    {
        /// <summary>
        /// Taps the screen at point x, y.
        /// </summary>
        Task Tap(int x, int y, CancellationToken cancellationToken);
    }
}
