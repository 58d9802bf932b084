/*
 * Builds an XcuiTestClient on top of a TestManagerClient created by the injected factory. The new
 * client also receives its own logger and the logger factory. The muxer and device context go only
 * to the base class, and the overload that takes a service name is not supported.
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
    public class XcuiTestClientFactory : ClientFactory<XcuiTestClient>
    {
        private readonly ClientFactory<TestManagerClient> testManagerClientFactory;

        public XcuiTestClientFactory(
            MuxerClient muxer,
            DeviceContext context,
            ClientFactory<TestManagerClient> testManagerClientFactory,
            ILoggerFactory loggerFactory)
            : base(muxer, context, loggerFactory)
        {
            this.testManagerClientFactory = testManagerClientFactory ?? throw new ArgumentNullException(nameof(testManagerClientFactory));
        }

        public override async Task<XcuiTestClient> CreateAsync(CancellationToken cancellationToken)
        {
            // A failure creating the TestManagerClient propagates, and no XcuiTestClient is built.
            return new XcuiTestClient(await this.testManagerClientFactory.CreateAsync(cancellationToken), this.LoggerFactory.CreateLogger<XcuiTestClient>(), this.LoggerFactory);
        }

        public override Task<XcuiTestClient> CreateAsync(string serviceName, CancellationToken cancellationToken)
        {
            // Throws NotImplementedException for any service name.
            throw new System.NotImplementedException();
        }
    }
}
