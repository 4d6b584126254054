/*
 * Runs the SOAP connector as a Windows service on the .NET generic host, whose single hosted
 * service wraps one core service. The core service is built once in the constructor, and host
 * start and stop are passed straight to it. All work happens synchronously inside those calls.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Alrenex.Talvivex.Common.DataProtection;
using Alrenex.Talvivex.Common.Interfaces;
using Alrenex.Talvivex.Common.ServiceHost;
using Alrenex.Talvivex.Connector.SOAP.Core;
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.Service
{
    internal class Program
    {
        public static void Main(string[] args)
        {
            // Run blocks until the host shuts down, which for a Windows service happens when the
            // service is stopped.
            CreateHostBuilder(args).Build().Run();
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .UseWindowsService()
                .ConfigureServices((hostContext, services) =>
                {
                    services.AddHostedService<SOAPConnectorService>();
                });

        internal class SOAPConnectorService : BackgroundService
        {
            private Core.Service _coreService;
            private CancellationTokenSource _cancellationTokenSource;

            public SOAPConnectorService()
            {
                ServiceSettings serviceSettings = new ServiceSettings(null, CommonSOAP64.ModuleName, CommonSOAP64.ShortModuleName, CommonSOAP64.DefaultPodServicePort, CommonSOAP64.DefaultPodStatusServicePort, false);
                // The store's folders and module name come from the settings built just above, so
                // the settings must be created first.
                Common.DataProtection.SecureStore secureStore = new Common.DataProtection.SecureStore(serviceSettings.SecretFolder, serviceSettings.ModuleParentFolder, serviceSettings.ModuleName, "Alrenex.Talvivex.Connector.SOAP.Service");

                _coreService = new Core.Service(secureStore, serviceSettings);
                _cancellationTokenSource = new CancellationTokenSource();
            }

            public override Task StartAsync(CancellationToken cancellationToken)
            {
                // Initialize runs before Start, and the host counts the service as started only
                // after both return.
                _coreService.Initialize();
                _coreService.Start();

                return Task.CompletedTask;
            }

            public override Task StopAsync(CancellationToken cancellationToken)
            {
                _coreService.Stop();

                return Task.CompletedTask;
            }

            protected override Task ExecuteAsync(CancellationToken stoppingToken)
            {
                return Task.CompletedTask;
            }
        }
    }
}
