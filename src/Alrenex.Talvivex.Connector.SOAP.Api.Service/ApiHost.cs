/*
 * Starts the connector's web API. Settings are built from the command-line arguments and the
 * module constants, handed to Startup, and used to build a Kestrel host with IIS integration on
 * the settings' base URL. Once the host is running, its bound addresses are registered and the
 * call blocks until shutdown.
 */
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Alrenex.Talvivex.Common.ApiHost;
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.WebApi
{
    public class ApiHost
    {
        public void Run(string[] args)
        {
            var hostSettings = new HostSettings();

            hostSettings.Initialize(args, CommonSOAP64.ModuleName, CommonSOAP64.ShortModuleName, CommonSOAP64.ConnectorServiceId, CommonSOAP64.ConnectorServiceName, CommonSOAP64.ConnectorWebServiceId, CommonSOAP64.ConnectorWebServiceName, CommonSOAP64.DefaultPodApiPort);
            // Set this before BuildWebHost, because building the host runs
            // Startup.ConfigureServices, which reads this static property.
            Startup.HostSettings = hostSettings;
            var host = BuildWebHost(args, hostSettings.BaseUrl);
            host.Start();

            Startup.HostSettings.RegisterServiceEndpoint(host.ServerFeatures
                .Get<Microsoft.AspNetCore.Hosting.Server.Features.IServerAddressesFeature>().Addresses);

            host.WaitForShutdown();
        }

        public static IWebHost BuildWebHost(string[] args, string baseUrl) =>
            WebHost.CreateDefaultBuilder(args)
                .UseKestrel()
                .UseUrls(baseUrl)
                .UseIIS()
                .UseStartup<Startup>()
                .Build();
    }
}
