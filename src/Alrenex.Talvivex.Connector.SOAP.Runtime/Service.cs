/*
 * Wires the connector runtime together. Initialize creates a logger that writes under the
 * configured data folder, the service endpoints, a SOAP platform, and a two-level dispatch chain
 * (target, then operation) for a TCP server stream. Run, Start and Stop only forward to that
 * stream. Initialize must be called first, or these calls hit unset fields and throw a
 * NullReferenceException.
 */
using Alrenex.Talvivex.Common.IPC;
using Alrenex.Talvivex.Common.IPC.Server;
using Alrenex.Talvivex.Common.Interfaces;
using Alrenex.Talvivex.Common.Logging;
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts;
using Alrenex.Talvivex.Connector.SOAP.Runtime.Platform;
using Alrenex.Talvivex.Connector.SOAP.Runtime.Server;

namespace Alrenex.Talvivex.Connector.SOAP.Runtime
{
    public class Service
    {
        private AppSettings _appSettings;

        private ServerTcpStream _serverStream;
        private ServiceEndpoints _serviceEndpoints;

        private ILogger _logger;

        public Service(AppSettings appSettings)
        {
            _appSettings = appSettings;
        }

        public void Initialize()
        {
            LoggerCallback loggerCallback = new LoggerCallback();
            _logger = new LoggerFactory().CreateLogger(
                CommonSOAP64.ConnectorRuntimeLoggerName, true,
                CommonSOAP.GetLogFolder(_appSettings.DataFolder, CommonSOAP64.ModuleName, CommonSOAP64.ConnectorRuntimeServiceName),
                loggerCallback);
            _logger.LogInfo("Started");

            _serviceEndpoints = new ServiceEndpoints(_appSettings.DataFolder, _logger);

            // Create the WebService Platform
            IPlatformService platform = new SoapService(_logger);

            // Setup the Dispatch Mechanism
            PlatformServiceDispatch platformServiceDispatch = new PlatformServiceDispatch(platform);
            // The server stream receives only this outer layer, which serializes calls into the
            // operation dispatcher.
            TargetDispatch targetDispatch = new TargetDispatch(platformServiceDispatch);

            // Setup the Server
            _serverStream = new ServerTcpStream(_serviceEndpoints, CommonSOAP64.ConnectorRuntimeServiceId, CommonSOAP64.ConnectorRuntimeServiceName, 0, targetDispatch, _logger);
        }

        public void Run()
        {
            _serverStream.Run();
        }

        public void Start()
        {
            _serverStream.Start();
        }

        public void Stop()
        {
            // The message is logged before the stream stops, so it is written even if stopping
            // throws.
            _logger.LogInfo("Stopped");
            _serverStream.Stop();
        }

    }
}
