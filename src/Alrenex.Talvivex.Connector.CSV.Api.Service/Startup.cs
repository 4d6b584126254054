/*
 * Configures the connector API host. ConfigureServices sets up data protection, the identity
 * store, a TCP channel to the connector service, basic authentication, MVC and the RPC clients
 * that controllers receive, then starts the channel. Configure sets the order of the request
 * pipeline. Most settings come from the static HostSettings, which ApiHost.Run must assign before
 * the host is built; if it is still null, the first access throws a NullReferenceException.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Alrenex.Talvivex.Common.ApiHost;
using Alrenex.Talvivex.Common.Identity;
using Alrenex.Talvivex.Common.Interfaces;
using Alrenex.Talvivex.Common.IPC;
using Alrenex.Talvivex.Common.IPC.Client;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Connector.CSV.IPC.Client;
using System;

namespace Alrenex.Talvivex.Connector.CSV.WebApi
{
    public class Startup
    {
        public static IHostSettings HostSettings { get; set; }

        private readonly ILoggerFactory _loggerFactory;

        public Startup(ILoggerFactory loggerFactory)
        {
            _loggerFactory = loggerFactory;
        }

        // This method gets called by the runtime. Use this method to add services to the container
        // For more information on how to configure your application, visit https://go.microsoft.com/fwlink/?LinkID=398940
        public void ConfigureServices(IServiceCollection services)
        {
            // Note: It's absolute necessary to store the data protection key in a permanent storage location.
            // Otherwise we will get an invalid result on AntiForgeryToken verfication.
            // https://stackoverflow.com/questions/40536502/anti-forgery-token-validation-failiure-after-upgrading-to-asp-net-core-1-1-0
            HostSettings.ConfigureDataProtection(services, _loggerFactory);

            services.Configure<Microsoft.AspNetCore.Builder.IISOptions>(options =>
            {
                options.ForwardClientCertificate = false;
            });

            IIdentityService identityService;
            try
            {
                identityService = IdentityService.Create(HostSettings.SecretFolder, HostSettings.UacFolder, true);
            }
            catch (Exception ex)
            {
                HostSettings.Logger.LogError("User Store initialisation failed. The database schema may not be up to date. " + ex.Message);
                // The error is logged with a hint about the schema and then rethrown, so a broken
                // user store stops startup rather than letting the service run without identity.
                throw;
            }

            // This instance is registered below as the single IChannel for the container.
            var tcpChannel = new ClientTcpStream(0,
                                                 HostSettings.ServiceName + " Web API Client",
                                                 HostSettings.ServiceId,
                                                 null,
                                                 HostSettings.ServiceEndpoints,
                                                 HostSettings.Logger,
                                                 ClientTcpStream.DefaultReceiveTimeout, ClientTcpStream.DefaultConnectTimeoutMillisecs, true);

            if(HostSettings.ServiceIpAddress != null)
            {
                // IPAddress.Parse throws FormatException on malformed text, which aborts startup.
                // The override is applied only when an address is configured.
                var ipAddress = System.Net.IPAddress.Parse(HostSettings.ServiceIpAddress);
                tcpChannel.SetServerIpAddress(ipAddress);
            }

            // The scheme name appears twice and the two must match, because the first call makes
            // it the default scheme that [Authorize] uses.
            services.AddAuthentication("BasicAuthentication")
                    .AddScheme<AuthenticationSchemeOptions, CustomAuthenticationHandler>("BasicAuthentication", null);

            services.AddMvc(option =>
            {
                // UseMvc in Configure requires endpoint routing to be off; if it is left on,
                // ASP.NET Core throws at startup.
                option.EnableEndpointRouting=false;
            });

            // These are registered as transient, so each controller instance gets a fresh RPC
            // client.
            services.AddTransient<ITopicsRpc, TopicsRpc>();
            services.AddTransient<ISettingsRpc, SettingsRpc>();
            services.AddTransient<IStorageRpc, StorageRpc>();
            services.AddSingleton(typeof(IChannel), tcpChannel);
            services.AddSingleton(typeof(IIdentityService), identityService);
            services.AddSingleton(typeof(IServiceEndpoints), HostSettings.ServiceEndpoints);
            services.AddSingleton(typeof(Alrenex.Talvivex.Common.Interfaces.ILogger), HostSettings.Logger);
            // The channel starts once it is registered. Requests that need it can arrive only
            // after host.Start in ApiHost.
            tcpChannel.Start();
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            // Authentication must run before authorization, so that the roles named by the
            // controllers' Authorize attributes are known when they are checked.
            app.UseAuthentication();
            app.UseAuthorization();
            Alrenex.Talvivex.Common.ApiHost.HostSettings.ConfigureStaticFileService(app);
            app.UseMvc();
        }
    }
}
