/*
 * Fixed identity values for the SOAP connector: default ports for its pod API, service and status
 * service, display and logger names, and the Guids for its services and connector type. The names
 * and Guids are static readonly, so other assemblies read them at run time. The three ports are
 * const, so their values are copied into callers when they compile.
 */
using System;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts
{
    public class CommonSOAP64
    {
        public const int DefaultPodApiPort = 7322;
        public const int DefaultPodServicePort = 7352;
        public const int DefaultPodStatusServicePort = 7382;

        public static readonly string ModuleName = "SOAP Connector";
        public static readonly string ShortModuleName = "SOAP";

        /// <summary>
        /// Each service has a Guid paired with a display name. Changing a Guid gives that service a
        /// different identity.
        /// </summary>
        public static readonly Guid ConnectorServiceId = new Guid("f3136a48-8fcc-4616-8d7d-66e59f9f96d4");
        public static readonly string ConnectorServiceName = "SOAP Connector Service";

        public static readonly Guid ConnectorStatusServiceId = new Guid("0e130e38-a579-45f9-b6d0-d26825a5b4dd");
        public static readonly string ConnectorStatusServiceName = "SOAP Connector Status";

        public static readonly Guid ConnectorRuntimeServiceId = new Guid("52f05308-4970-4a3d-ac4b-ef31e5da1e75");
        public static readonly string ConnectorRuntimeServiceName = "SOAP Connector Runtime";

        public static readonly Guid ConnectorWebServiceId = new Guid("119c716c-6da3-4325-ab24-5556e6e82abe");
        public static readonly string ConnectorWebServiceName = "SOAP Connector Api";

        public static readonly Guid ConnectorTypeId = new Guid("16899685-249f-4f5b-afa7-ea6287a5ba77");

        public static readonly string ConnectorLoggerName = "SOAP Connector";
        public static readonly string ConnectorRuntimeLoggerName = "SOAP Connector Runtime";
    }
}
