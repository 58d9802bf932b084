/*
 * Registers factories for Instruments clients and remote-server channels in a dependency injection
 * container, each keyed by the generic factory type a consumer asks for.
 */
using Kaponata.iOS;
using Microsoft.Extensions.DependencyInjection;
using Dalrilor.iOS.Instruments.Channels.ApplicationListing;
using Dalrilor.iOS.Instruments.Channels.DeviceInfo;
using Dalrilor.iOS.Instruments.Channels.ProcessControl;
using Dalrilor.iOS.Instruments.Channels.XCTestManagerIDEInterface;
using Dalrilor.iOS.Instruments.RemoteServer;
using Dalrilor.iOS.Instruments.XcuiTest;

namespace Dalrilor.iOS.Instruments
{
    /// <summary>
    /// Extends the <see cref="IServiceCollection"/> type.
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Add Instruments-related services to the service container.
        /// </summary>
        /// <param name="services">The service collection to which to add the services.</param>
        /// <returns>The service collection.</returns>
        public static IServiceCollection AddInstruments(this IServiceCollection services)
        {
            // Transient lifetime builds a new factory each time one is resolved; if the same
            // service type is registered again elsewhere, resolving a single service returns the
            // last registration added.
            services.AddTransient<ClientFactory<RemoteServerClient>, RemoteServerClientFactory>();
            services.AddTransient<ClientFactory<TestManagerClient>, TestManagerClientFactory>();
            services.AddTransient<ClientFactory<XcuiTestController>, XcuiTestControllerFactory>();
            services.AddTransient<ClientFactory<XcuiTestClient>, XcuiTestClientFactory>();
            // Channel factories are keyed by RemoteServerChannelFactory of the channel type, so a
            // consumer resolves the factory for one specific channel; ControlChannel is qualified
            // with Channels because no using directive here imports that namespace.
            services.AddTransient<RemoteServerChannelFactory<Channels.ControlChannel>, Channels.ControlChannelFactory>();
            services.AddTransient<RemoteServerChannelFactory<DeviceInfoChannel>, DeviceInfoChannelFactory>();
            services.AddTransient<RemoteServerChannelFactory<ApplicationListingChannel>, ApplicationListingChannelFactory>();
            services.AddTransient<RemoteServerChannelFactory<ProcessControlChannel>, ProcessControlChannelFactory>();
            services.AddTransient<RemoteServerChannelFactory<XCTestManagerIDEInterfaceChannel>, XCTestManagerIDEInterfaceChannelFactory>();
            // Returning the same collection lets calls be chained.
            return services;
        }
    }
}
