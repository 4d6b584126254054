/*
 * Starts the CSV connector's Web API. Run fills a HostSettings from the command line and the
 * module's fixed ids, names and default port, and hands it to Startup through a static property.
 * It then builds and starts a Kestrel host on the settings' base URL, registers the addresses the
 * server reports, and blocks until shutdown.
 */
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Alrenex.Talvivex.Common.ApiHost;
using Alrenex.Talvivex.Common.Interfaces;
using Alrenex.Talvivex.Connector.CSV.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.CSV.WebApi
{
    public class ApiHost
    {
        public void Run(string[] args)
        {
            var hostSettings = new HostSettings();

            hostSettings.Initialize(args,
                CommonCSV64.ModuleName,
                CommonCSV64.ShortModuleName,
                CommonCSV64.ConnectorServiceId,
                CommonCSV64.ConnectorServiceName,
                CommonCSV64.ConnectorWebServiceId,
                CommonCSV64.ConnectorWebServiceName,
                CommonCSV64.DefaultPodApiPort,
                false);

            // This must be set before the host is built and started, because Startup reads this
            // static property while it configures services.
            Startup.HostSettings = hostSettings;

            var host = BuildWebHost(args, hostSettings.BaseUrl);
            host.Start();

            Startup.HostSettings.RegisterServiceEndpoint(host.ServerFeatures.Get<Microsoft.AspNetCore.Hosting.Server.Features.IServerAddressesFeature>().Addresses);

            host.WaitForShutdown();
        }

        public static IWebHost BuildWebHost(string[] args, string baseUrl)
        {
            var bldr = WebHost.CreateDefaultBuilder(args)
                .UseKestrel()
                .UseUrls(baseUrl)
                .UseStartup<Startup>();

            return bldr.Build();
        }
    }
}
