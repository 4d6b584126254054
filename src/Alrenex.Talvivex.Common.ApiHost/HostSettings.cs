/*
 * Loads a host process's settings from an optional appsettings.json beside the executing assembly.
 * It then fills in folders, vendor, product, listen address, port, logger and service identity,
 * either from pod-style command-line arguments when "--pod" is present or from that configuration.
 * InitializeEx must run first, because the other members read the properties and the configuration
 * root it leaves behind. It also writes derived values such as DataFolder, UacFolder and BaseUrl
 * back into that root, so GetSetting returns them too. Afterwards RegisterServiceEndpoint creates
 * the endpoint for the API port, ConfigureDataProtection keeps keys under SecretFolder off
 * Windows, and ConfigureStaticFileService serves the "static" folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Alrenex.Talvivex.Common.Logging;
using System.Security.Claims;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.DataProtection.AuthenticatedEncryption;
using Microsoft.AspNetCore.DataProtection.AuthenticatedEncryption.ConfigurationModel;
using Microsoft.AspNetCore.DataProtection.KeyManagement;
using Microsoft.AspNetCore.DataProtection.Repositories;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Alrenex.Talvivex.Common.Interfaces;
using Alrenex.Talvivex.Common.IPC;
using System.Runtime.InteropServices;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.FileProviders;
using ILogger = Alrenex.Talvivex.Common.Interfaces.ILogger;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Common.ApiHost
{
    /// <summary>
    /// Read-only view of what HostSettings fills in during initialization, plus the operations a
    /// host calls once initialization has finished.
    /// </summary>
    public interface IHostSettings
    {
        string VendorName { get; }
        string ProductName { get; }
        string ModuleName { get; }
        string DataFolder { get; }
        string SecretFolder { get; }
        string UacFolder { get; }
        Guid WebServiceId { get; }
        string WebServiceName { get; }
        string ServiceName { get; }
        Guid ServiceId { get; }
        IServiceEndpoints ServiceEndpoints { get; }
        IServiceEndpoint ServiceEndpoint { get; }
        string ServiceIpAddress { get; }
        ILogger Logger { get; }
        bool HasReverseProxy { get; }
        string GetSetting(string key);
        Task RegisterServiceEndpoint(ICollection<string> addresses);
        void ConfigureDataProtection(IServiceCollection services, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory);
    }

    public class HostSettings : IHostSettings
    {
        /// <summary>
        /// Built in InitializeEx and null before it; it also serves as a working store, since
        /// initialization writes overrides and derived values into it and GetSetting reads them
        /// back.
        /// </summary>
        private IConfigurationRoot _config;
        /// <summary>
        /// Kept from InitializeEx so ConfigureDataProtection can pick the core keys folder or the
        /// per-module one.
        /// </summary>
        private bool _isCore;

        public string DataFolder { get; private set; }
        public string SecretFolder { get; private set; }
        public string UacFolder { get; private set; }
        public string VendorName { get; private set; }
        public string ProductName { get; private set; }
        public string ModuleName { get; private set; }
        public string BaseUrl { get; private set; }
        public Guid WebServiceId { get; private set; }
        public string WebServiceName { get; private set; }

        public string ServiceName { get; private set; }
        public Guid ServiceId { get; private set; }


        public ILogger Logger { get; private set; }
        public IServiceEndpoints ServiceEndpoints { get; private set; }
        public IServiceEndpoint ServiceEndpoint { get; private set; }
        public string ServiceIpAddress { get; private set; }
        /// <summary>
        /// Set only by RegisterServiceEndpoint on its address-loop path, to the port whose
        /// registration succeeded.
        /// </summary>
        public int ServicePort { get; private set; }
        public bool HasReverseProxy { get; private set; }
        public bool IsPod { get; private set; }

        /// <summary>
        /// Passes null vendor and product, so both come from appsettings.json or, in pod mode, from
        /// the pod defaults and arguments.
        /// </summary>
        public void Initialize(string[] args, string moduleName, string shortModuleName, Guid serviceId,
            string serviceName, Guid apiServiceId, string apiServiceName, int defaultPodApiServicePort,
            bool isCore = false)
        {
            InitializeEx(args, null, null, moduleName, shortModuleName, serviceId, serviceName, apiServiceId,
                apiServiceName, defaultPodApiServicePort, isCore);
        }

        public void InitializeEx(string[] args, string vendorName, string productName, string moduleName, string shortModuleName, Guid serviceId,
            string serviceName, Guid apiServiceId, string apiServiceName, int defaultPodApiServicePort,
            bool isCore)
        {
            _isCore = isCore;
            IsPod = false;
            // "--pod" may appear at any position; the loop stops at the first match.
            if (args.Length > 0)
            {
                foreach (var arg in args)
                {
                    if (arg == "--pod")
                    {
                        IsPod = true;
                        break;
                    }

                }
            }

            // The JSON file is optional and not reloaded on change, so a missing file gives an
            // empty configuration and every value then comes from code or arguments.
            _config = new ConfigurationBuilder()
                .SetBasePath(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)!)
                .AddJsonFile("appsettings.json", true, false)
                .Build();

            // In pod mode RunFromPodArgs overwrites these keys with fixed defaults, so there only
            // a "Vendor=" or "Product=" argument changes them.
            if (vendorName != null)
            {
                _config["Vendor"] = vendorName;
            }
            if (productName != null)
            {
                _config["Product"] = productName;
            }


            if (IsPod)
            {
                RunFromPodArgs(args, _config, moduleName, shortModuleName, serviceId, serviceName, apiServiceId, apiServiceName, defaultPodApiServicePort, isCore);
                // Pod mode requires both folders, whereas app-settings mode allows SecretFolder to
                // stay null, in which case the UAC folder is placed under the data folder instead.
                if (DataFolder == null)
                {
                    throw new Exception("Data folder is not defined.");
                }

                if (SecretFolder == null)
                {
                    throw new Exception("Secure folder is not defined.");
                }
            }
            else
            {
                RunFromAppSettings(args, _config, moduleName, serviceId, serviceName, apiServiceId, apiServiceName, isCore);
            }

            if (VendorName == null)
            {
                throw new Exception("Vendor folder is not defined.");
            }
            if (ProductName == null)
            {
                throw new Exception("Product folder is not defined.");
            }
        }

        private void RunFromPodArgs(string[] args, IConfigurationRoot config, string moduleName, string shortModuleName, Guid serviceId,
            string serviceName, Guid apiServiceId, string apiServiceName, int defaultApiServicePort,
            bool isCore)
        {
            // Pod mode listens on all interfaces, unlike the loopback address used by
            // RunFromAppSettings; defaults are written first so that the arguments below can
            // override them.
            config["ListenIpAddress"] = "0.0.0.0";

            config["ApiPort"] = defaultApiServicePort.ToString();
            
            config["DataFolder"] = "/dataristix-data";
            config["SecretFolder"] = "/dataristix-secret";
            config["Vendor"] = "Alrenex";
            config["Product"] = "Dataristix";
            string serviceHost = null;


            // Prefixes match case-insensitively, so "--APIPORT=\"8080\"" stores 8080 once the
            // quotes are stripped. Any other argument whose '=' sits after its first character is
            // stored verbatim under the text before '=': "Product=Demo" sets config["Product"].
            // Arguments without '=', such as "--pod", are ignored.
            foreach (var arg in args)
            {
                if (arg.StartsWith("--datafolder=", StringComparison.InvariantCultureIgnoreCase))
                {
                    config["DataFolder"] = GetArgWithoutQuotationMarks(arg.Substring("--datafolder=".Length));
                }
                if (arg.StartsWith("--secretfolder=", StringComparison.InvariantCultureIgnoreCase))
                {
                    config["SecretFolder"] = GetArgWithoutQuotationMarks(arg.Substring("--secretfolder=".Length));
                }
                else if (arg.StartsWith("--servicehost=", StringComparison.InvariantCultureIgnoreCase))
                {
                    serviceHost = GetArgWithoutQuotationMarks(arg.Substring("--servicehost=".Length));
                }
                else if (arg.StartsWith("--apiport=", StringComparison.InvariantCultureIgnoreCase))
                {
                    config["ApiPort"] = GetArgWithoutQuotationMarks(arg.Substring("--apiport=".Length));
                }
                else
                {
                    var pos = arg.IndexOf('=');
                    if (pos > 0)
                    {
                        var key = arg.Substring(0, pos);
                        var value = arg.Substring(pos + 1);
                        config[key] = value;
                    }
                }
            }


            // The endpoints object is created before ReadConfig here because its IsKubernetes flag
            // decides whether the service host gets resolved. The same flag is passed to
            // ReadConfig so that it skips the lookup too.
            ServiceEndpoints = new DefaultServiceEndpoints();
            if (!ServiceEndpoints.IsKubernetes)
            {
                ResolveServiceHost(serviceHost, config);
            }
            ReadConfig(config, args, moduleName,
                serviceId, serviceName, apiServiceId, apiServiceName, isCore, ServiceEndpoints.IsKubernetes);
        }

        private void RunFromAppSettings(string[] args, IConfigurationRoot config, string moduleName, Guid serviceId,
            string serviceName, Guid apiServiceId, string apiServiceName, bool isCore)
        {
            // Loopback-only listening. ServiceEndpoints is created after ReadConfig because its
            // constructor takes DataFolder and Logger, which ReadConfig sets.
            config["ListenIpAddress"] = "127.0.0.1";

            ReadConfig(config, args, moduleName, serviceId,
                serviceName, apiServiceId, apiServiceName, isCore, false);

            ServiceEndpoints = new ServiceEndpoints(DataFolder, Logger);
        }


        private void ReadConfig(IConfigurationRoot config, string[] args, string moduleName, Guid serviceId,
            string serviceName, Guid apiServiceId, string apiServiceName, bool isCore, bool isKubernetes)

        {
            // Fills the public properties from the merged configuration and creates the UAC folder
            // and the logger. It also computes BaseUrl and, outside Kubernetes, resolves
            // config["ServiceHost"].
            VendorName = config["Vendor"];
            ProductName = config["Product"];
            if (VendorName == null || ProductName == null)
            {
                throw new Exception("Vendor or product not defined");
            }

            ModuleName = moduleName;

            var dataPath = config["DataFolder"];
            if (dataPath == null)
            {

                // With Vendor "V" and Product "P" this gives <CommonApplicationData>/V/P. The
                // value is written back so GetSetting("DataFolder") returns the same path.
                dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    config["Vendor"], config["Product"]);
                config["DataFolder"] = dataPath;
            }

            DataFolder = dataPath;
            SecretFolder = config["SecretFolder"];


            // An explicit UacFolder setting is used as given and not created. Otherwise the folder
            // is derived as SecretFolder/Core/uac or dataPath/core/uac and created if absent; the
            // two paths differ in the case of "Core", which matters on case-sensitive file
            // systems.
            var uacPath = config["UacFolder"];
            if (uacPath == null)
            {
                if (SecretFolder != null)
                {
                    uacPath = Path.Combine(SecretFolder, "Core", "uac");
                }
                else
                {
                    uacPath = Path.Combine(dataPath, "core", "uac");
                }
                if (!Directory.Exists(uacPath))
                {
                    Directory.CreateDirectory(uacPath);
                }
                config["UacFolder"] = uacPath;
            }

            UacFolder = uacPath;

            // Failures from logger setup through host resolution are printed to the console before
            // being rethrown, since the logger may not exist yet when they occur.
            try
            {
                string logFolder;
                // A core host with API service name "api" logs to dataPath/core/logs/api.txt,
                // because Path.Combine skips the empty segment; module "m" logs to
                // dataPath/modules/m/logs/api.txt.
                if (isCore)
                {
                    logFolder = GetLogFolder(dataPath, "", "core", apiServiceName);
                }
                else
                {
                    logFolder = GetLogFolder(dataPath, "modules", moduleName, apiServiceName);
                }
                var loggerFactory = new Alrenex.Talvivex.Common.Logging.LoggerFactory();

                ILogger logger = loggerFactory.CreateLogger(apiServiceName, true, logFolder);

                logger.LogDebug("{0} running", apiServiceName);

                var port = 0;
                var portConfig = config["ApiPort"];
                if (portConfig != null)
                {
                    port = int.Parse(portConfig);
                }


                BaseUrl = "http://" + config["ListenIpAddress"] + ":" + port;
                config["BaseUrl"] = BaseUrl;
                ServiceId = serviceId;
                ServiceName = serviceName;
                WebServiceId = apiServiceId;
                WebServiceName = apiServiceName;
                Logger = logger;
                HasReverseProxy = GetHasReverseProxy();

                if (!isKubernetes)
                {
                    ResolveServiceHost(config["ServiceHost"], config);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Does nothing for a null host. Otherwise it takes the first DNS address, which may be
        /// IPv4 or IPv6, and stores it in both the property and the configuration. Any lookup
        /// failure, including an empty address list, becomes a plain Exception carrying the host
        /// name and the inner message only.
        /// </summary>
        private void ResolveServiceHost(string podServiceHost,
            IConfigurationRoot config)
        {
            if (podServiceHost != null)
            {
                config["ServiceHost"] = podServiceHost;
                try
                {
                    var hostEntries = Dns.GetHostEntry(podServiceHost);
                    ServiceIpAddress = hostEntries.AddressList[0].ToString();

                    config["ServiceIpAddress"] = ServiceIpAddress;
                }
                catch (Exception e)
                {
                    throw new Exception("Failed to resolve pod service host IP address for " + podServiceHost + ". " + e.Message);
                }
            }
        }


        private string GetLogFolder(string dataFolder, string moduleParentFolder, string moduleName,
            string loggerName)
        {
            if (string.IsNullOrEmpty(dataFolder))
            {
                throw new Exception("Data folder not defined");
            }

            return Path.Combine(dataFolder, moduleParentFolder, moduleName, "logs", loggerName + ".txt");
        }

        /// <summary>
        /// Reads the process command line directly rather than the arguments given to InitializeEx;
        /// index 0 is the program path, so only the first real argument is tested.
        /// </summary>
        private bool GetHasReverseProxy()
        {
            var args = Environment.GetCommandLineArgs();
            return (args != null && args.Length > 1 && (args[1] == "/hosted" || args[1] == "--hosted"));
        }

        /// <summary>
        /// A value that starts with a double quote loses its first and last characters, so
        /// "\"/data\"" becomes /data; the closing quote is expected to be the final character.
        /// </summary>
        private string GetArgWithoutQuotationMarks(string arg)
        {
            if (arg.StartsWith('"'))
            {
                return arg.Substring(1, arg.Length - 2);
            }

            return arg;
        }

        /// <summary>
        /// Exactly one of three paths runs: a hosted process only logs, a pod registers the port
        /// known for WebServiceId, and otherwise the listening addresses are tried in order.
        /// </summary>
        public async Task RegisterServiceEndpoint(ICollection<string> addresses)
        {
            if (HasReverseProxy)
            {
                Logger.LogInfo("Running as hosted API process");
                return;
            }

            if (IsPod)
            {
                

                // In a pod the port comes from ServiceEndpoints rather than from the addresses,
                // and ServicePort is left unset.
                int podPort = ServiceEndpoints.GetPort(WebServiceId);
                ServiceEndpoint = ServiceEndpoints.CreateServiceEndpoint(WebServiceName, WebServiceId, podPort, Logger);

                Logger.LogInfo("Listening on port " + podPort);
                return;
            }


            // Addresses with port 0 are skipped. Each remaining one gets up to five attempts with
            // a 5-second pause after every failure, so about 25 seconds before the error is logged
            // and the next address is tried. The first success returns, which means later
            // addresses are never registered.
            foreach (var baseUri in addresses)
            {
                var uri = new Uri(baseUri);
                var port = uri.Port;
                if (port != 0)
                {
                    var i = 0;
                    while (i < 5)
                    {
                        try
                        {
                            ServiceEndpoint = ServiceEndpoints.CreateServiceEndpoint(WebServiceName, WebServiceId, port, Logger);
                            ServicePort = port;

                            Logger.LogInfo("Listening on port " + port);
                            return;
                        }
                        catch (Exception e)
                        {
                            Logger.LogError("Port registration failed: {0}", e.Message);
                            ServiceEndpoint?.Dispose();
                            await Task.Delay(5000).ConfigureAwait(false);
                        }

                        i++;
                    }

                    Logger.LogError("Service endpoint registration failed.");
                }
            }

        }



        /// <summary>
        /// Windows hosts are left with the default data-protection setup; on other systems
        /// SecretFolder must be set. A core host keeps keys in SecretFolder/Core/keys and module
        /// "m" in SecretFolder/modules/m/keys, with both the XmlRepository option and
        /// PersistKeysToFileSystem pointing there. Payloads use AES-256-CBC with HMAC-SHA256
        /// validation.
        /// </summary>
        public void ConfigureDataProtection(IServiceCollection services, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                string keysFolder;
                if (_isCore)
                {
                    keysFolder = Path.Combine(SecretFolder, "Core", "keys");
                }
                else
                {
                    keysFolder = Path.Combine(SecretFolder, "modules", ModuleName, "keys");
                }

                services.Configure<KeyManagementOptions>(options =>
                {
                    options.XmlRepository = new FileSystemXmlRepository(new DirectoryInfo(keysFolder), loggerFactory);
                });
                services.AddDataProtection()
                    .PersistKeysToFileSystem(new DirectoryInfo(keysFolder))
                    .UseCryptographicAlgorithms(new AuthenticatedEncryptorConfiguration()
                    {
                        EncryptionAlgorithm = EncryptionAlgorithm.AES_256_CBC,
                        ValidationAlgorithm = ValidationAlgorithm.HMACSHA256
                    });
            }
        }

        /// <summary>
        /// Returns null for an absent key; values written during initialization, such as BaseUrl,
        /// UacFolder and ServiceIpAddress, are included.
        /// </summary>
        public string GetSetting(string key)
        {
            return _config[key];
        }

        

        /// <summary>
        /// Serves the "static" folder next to the assembly at the site root. UseDefaultFiles must
        /// be registered before UseStaticFiles, because it only rewrites a directory request to a
        /// default document that UseStaticFiles then serves.
        /// </summary>
        public static void ConfigureStaticFileService(IApplicationBuilder app)
        {

            var physicalPath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)!, "static");

            var staticOptions = new StaticFileOptions
            {
                FileProvider = new PhysicalFileProvider(physicalPath),
                RequestPath = "",
                OnPrepareResponse = ctx =>
                {
                    // This runs after a file has been found and before its content is written.
                    // /admin responses are never cached, and a user without the Admin role gets a
                    // 403 with zero length, while the body is swapped for Stream.Null so the file
                    // content is discarded.
                    if (ctx.Context.Request.Path.StartsWithSegments("/admin"))
                    {
                        ctx.Context.Response.Headers["Cache-Control"] = "no-store";

                        if (!ctx.Context.User.IsInRole("Admin"))
                        {
                            ctx.Context.Response.StatusCode = StatusCodes.Status403Forbidden;
                            ctx.Context.Response.ContentLength = 0;
                            ctx.Context.Response.Body = Stream.Null;
                        }
                    }
                }
            };
            // Uses its own provider over the same folder, so default-document lookup sees exactly
            // the files that the static file middleware serves.
            var defaultsOptions = new DefaultFilesOptions
            {
                FileProvider = new PhysicalFileProvider(physicalPath),
                RequestPath = "",
                
            };
            app.UseDefaultFiles(defaultsOptions);
                
            app.UseStaticFiles(staticOptions);
        }

    }
}
