/*
 * Builds an XcuiTestController on top of a TestManagerClient created by the injected factory,
 * giving it a logger for its own type. The muxer and device context go only to the base class, and
 * the overload that takes a service name is not supported.
 */
using Kaponata.iOS.Muxer;
using Microsoft.Extensions.Logging;
using Dalrilor.iOS.Instruments.RemoteServer;
using System;
using System.Threading;
using System.Threading.Tasks;
using Dalrilor.iOS.Instruments.Services;
using Kaponata.iOS;

namespace Dalrilor.iOS.Instruments.XcuiTest
{
    /// <summary>
    /// Allows to access the <see cref="XcuiTestService"/> service.
    /// </summary>
    public class XcuiTestControllerFactory : ClientFactory<XcuiTestController>
    {
        private readonly ClientFactory<TestManagerClient> testManagerClientFactory;

        public XcuiTestControllerFactory(
            MuxerClient muxer,
            DeviceContext context,
            ClientFactory<TestManagerClient> testManagerClientFactory,
            ILoggerFactory loggerFactory)
            : base(muxer, context, loggerFactory)
        {
            this.testManagerClientFactory = testManagerClientFactory ?? throw new ArgumentNullException(nameof(testManagerClientFactory));
        }

        public override async Task<XcuiTestController> CreateAsync(CancellationToken cancellationToken)
        {
            // A failure creating the TestManagerClient propagates, and no controller is built.
            return new XcuiTestController(await testManagerClientFactory.CreateAsync(cancellationToken), this.LoggerFactory.CreateLogger<XcuiTestController>());
        }

        public override Task<XcuiTestController> CreateAsync(string serviceName, CancellationToken cancellationToken)
        {
            // Throws NotImplementedException for any service name.
            throw new NotImplementedException();
        }
    }
}
