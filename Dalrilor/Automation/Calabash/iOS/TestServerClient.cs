using Dalrilor.Primitives;
using Dalrilor.Runtime;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Automation.Calabash.iOS
{
    /// <summary>
    /// Provides access to a test server deployed to an iOS device.
    /// </summary>
    internal class TestServerClient : TestServerClientBase, ITestServerClient
    {
        public TestServerClient(EndPoint endPoint)
            : base(endPoint)
        {
        }

        /// <summary>
        /// The base class uses this relative path to shut the test server down.
        /// </summary>
        protected override string KillUrl => "/exit";

        /// <summary>
        /// The server counts as ready as soon as a ping succeeds.
        /// </summary>
        public override Task<bool> IsReady(CancellationToken cancellationToken)
        {
            return this.Ping(cancellationToken);
        }
    }
}
