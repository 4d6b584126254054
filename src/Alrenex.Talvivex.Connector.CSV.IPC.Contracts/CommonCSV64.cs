/*
 * Holds fixed identity values for the CSV connector: default ports for its API, service and status
 * service, display names, and the GUIDs that identify its services and connector type. Its members
 * match ICommonServiceIDs by name but are static, so the class cannot itself be passed as that
 * interface.
 */
using System;

namespace Alrenex.Talvivex.Connector.CSV.IPC.Contracts
{
    public class CommonCSV64
    {
        public const int DefaultPodApiPort = 7321;
        public const int DefaultPodServicePort = 7351;
        public const int DefaultPodStatusServicePort = 7381;

        public static readonly string ModuleName = "CSV Connector";
        public static readonly string ShortModuleName = "CSV";

        public static readonly Guid ConnectorServiceId = new Guid("e26809a3-492c-4b3b-89a2-a8b2a6506d49");
        public static readonly string ConnectorServiceName = "CSV Connector Service";

        public static readonly Guid ConnectorStatusServiceId = new Guid("64c90029-cbc2-4172-bed6-3c389017e31a");
        public static readonly string ConnectorStatusServiceName = "CSV Connector Status";

        public static readonly Guid ConnectorWebServiceId = new Guid("1b068b9a-83b4-4353-b705-7c5662b1422b");
        public static readonly string ConnectorWebServiceName = "CSV Connector Api";

        public static readonly Guid ConnectorTypeId = new Guid("5f7a17e2-a003-473f-b915-c51d5bb94a69");

        public static readonly string ConnectorLoggerName = "CSV Connector";
    }
}
