using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.WebDriver.Controllers
{
    /// <summary>
    /// The WebDriver specification requires us to wait after actions before returning the results.
    /// </summary>
    public static class Waiter
    {
        public static Task WaitForActionComplete(CancellationToken cancellationToken)
        {
            // Every action pays a fixed half-second delay; cancelling the token ends the wait
            // early with a cancellation exception.
            return Task.Delay(TimeSpan.FromMilliseconds(500), cancellationToken);
        }
    }
}
