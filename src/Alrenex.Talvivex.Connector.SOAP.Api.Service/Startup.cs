/*
 * Configures the web API host. ConfigureServices registers data protection, basic authentication,
 * MVC, the RPC clients and a TCP channel to the connector service, and Configure sets up the
 * request pipeline. All settings come from the static HostSettings, which must be assigned before
 * the host is built.
 */
using System;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Alrenex.Talvivex.Common.ApiHost;
using Alrenex.Talvivex.Common.Identity;
using Alrenex.Talvivex.Common.Interfaces;
using Alrenex.Talvivex.Common.IPC;
using Alrenex.Talvivex.Common.IPC.Client;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Connector.SOAP.IPC.Client;

namespace Alrenex.Talvivex.Connector.SOAP.WebApi
{
    public class Startup
    {
        private readonly ILoggerFactory _loggerFactory;

        /// <summary>
        /// Static because ApiHost assigns it before the framework constructs Startup. If it is
        /// still null, ConfigureServices fails at its first use.
        /// </summary>
        public static IHostSettings HostSettings { get; set; }

        public Startup(ILoggerFactory loggerFactory)
        {
            _loggerFactory = loggerFactory;
        }

        /// <summary>
        /// Configure dependency injection services
        /// </summary>
        /// <param name="services"></param>
        public void ConfigureServices(IServiceCollection services)
        {
            HostSettings.ConfigureDataProtection(services, _loggerFactory);

            services.Configure<IISOptions>(options =>
            {
                // Client certificates received through IIS are not forwarded to the app.
                options.ForwardClientCertificate = false;
            });

            IIdentityService identityService;
            try
            {
                identityService = IdentityService.Create(HostSettings.SecretFolder, HostSettings.UacFolder, true);
            }
            catch (Exception ex)
            {
                // Logs the likely cause, then rethrows so that host startup fails instead of
                // running without an identity service.
                HostSettings.Logger.LogError("User Store initialisation failed. The database schema may not be up to date. " + ex.Message);
                throw;
            }

            // One channel is created here and registered below as the single IChannel instance.
            var serverConnection = new ClientTcpStream(0, HostSettings.ServiceName + " Web API Client", HostSettings.ServiceId, null, HostSettings.ServiceEndpoints, HostSettings.Logger);

            services.AddAuthentication("BasicAuthentication")
               .AddScheme<AuthenticationSchemeOptions, CustomAuthenticationHandler>("BasicAuthentication", null);
            
            // UseMvc in Configure works only with endpoint routing turned off.
            services.AddMvc(option => option.EnableEndpointRouting = false);

            services.AddTransient<IWebServicesRpc, WebServicesRpc>();
            services.AddTransient<IMethodsRpc, MethodsRpc>();

            services.AddSingleton<IChannel>(serverConnection);
            services.AddSingleton<IIdentityService>(identityService);
            services.AddSingleton<IServiceEndpoints>(HostSettings.ServiceEndpoints);
            services.AddSingleton<Alrenex.Talvivex.Common.Interfaces.ILogger>(HostSettings.Logger);

            // The channel is started only after every service has been registered.
            serverConnection.Start();
        }

        /// <summary>
        /// Set-up authentication, static files and MVC
        /// </summary>
        /// <param name="app">The application builder to extend</param>
        /// <param name="env">The environment (provided as an argument by the host software)</param>
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            // Authentication runs before authorization so the controllers' role check sees the
            // identified user, and both run before UseMvc.
            app.UseAuthentication();
            app.UseAuthorization();
            Alrenex.Talvivex.Common.ApiHost.HostSettings.ConfigureStaticFileService(app);
            app.UseMvc();
        }
    }
}
