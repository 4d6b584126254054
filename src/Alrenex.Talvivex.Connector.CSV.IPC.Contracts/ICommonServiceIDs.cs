/*
 * Read-only set of names and GUIDs identifying a connector module, its service, status service,
 * web service, type and logger, for code that takes them through an interface.
 */
using System;

namespace Alrenex.Talvivex.Connector.CSV.IPC.Contracts
{
    public interface ICommonServiceIDs
    {
        string ModuleName { get; }
        string ShortModuleName { get; }

        Guid ConnectorServiceId { get; }
        string ConnectorServiceName { get; }

        Guid ConnectorStatusServiceId { get; }
        string ConnectorStatusServiceName { get; }

        Guid ConnectorWebServiceId { get; }
        string ConnectorWebServiceName { get; }

        Guid ConnectorTypeId { get; }

        string ConnectorLoggerName { get; }
    }
}
