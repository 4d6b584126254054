/*
 * Runs the CSV connector as a .NET generic host that can run as a Windows service, with one hosted
 * service wrapping the core connector. That hosted service builds the core service from module
 * settings and a secure store when it is constructed. On start it initializes and then starts the
 * core service, and on stop it stops it.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Configuration;
using Alrenex.Talvivex.Common.Interfaces;
using Alrenex.Talvivex.Common.DataProtection;
using Alrenex.Talvivex.Connector.CSV.IPC.Contracts;
using Alrenex.Talvivex.Connector.CSV.Core;
using Alrenex.Talvivex.Common.ServiceHost;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting.WindowsServices;

namespace Alrenex.Talvivex.Connector.CSV.Service
{
    class Program
    {
        public static void Main(string[] args)
        {
            // Run blocks until the host shuts down, and the host calls StopAsync on the way out.
            CreateHostBuilder(args).Build().Run();
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
            .UseWindowsService()
            .ConfigureServices((hostContext, services) =>
            {
                services.AddHostedService<CSVConnectorService>();

            });

        internal class CSVConnectorService : BackgroundService
        {
            private Alrenex.Talvivex.Connector.CSV.Core.Service? _coreService;
            private CancellationTokenSource? _cancellationTokenSource;

            /// <summary>
            /// The constructor takes no parameters, so its dependencies are built here instead of
            /// being injected.
            /// </summary>
            public CSVConnectorService()
            {
                // Create the settings for the module
                var settings = new Alrenex.Talvivex.Common.ServiceHost.ServiceSettings(null, CommonCSV64.ModuleName, CommonCSV64.ShortModuleName, CommonCSV64.DefaultPodServicePort, CommonCSV64.DefaultPodStatusServicePort, false);
                // Create the secure store
                var secureStore = new Alrenex.Talvivex.Common.DataProtection.SecureStore(secretFolder: settings.SecretFolder, settings.ModuleParentFolder, settings.ModuleName, "Alrenex.Talvivex.Connector.CSV.Service");
                // Create the core service
                _coreService = new Core.Service(serviceIds: new ServiceIds64bit(), secureStore: secureStore, settings: settings);
                _cancellationTokenSource = new CancellationTokenSource();
            }

            public override Task StartAsync(CancellationToken cancellationToken)
            {
                // Initialize is called before Start. Because this override does not call the base
                // StartAsync, BackgroundService never invokes ExecuteAsync.
                _coreService!.Initialize();
                _coreService!.Start();

                return Task.CompletedTask;
            }

            public override Task StopAsync(CancellationToken cancellationToken)
            {
                _coreService!.Stop();

                return Task.CompletedTask;
            }

            /// <summary>
            /// Returns at once, since the core service's work is driven from StartAsync.
            /// </summary>
            protected override Task ExecuteAsync(CancellationToken stoppingToken)
            {
                return Task.CompletedTask;
            }
        }
    }
}
