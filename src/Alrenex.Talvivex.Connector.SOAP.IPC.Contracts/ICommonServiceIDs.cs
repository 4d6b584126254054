/*
 * Declares read-only access to a module's names, service Guids, connector type and logger name.
 * The members mirror the static fields of CommonSOAP64, which does not itself implement this
 * interface and has no runtime logger name here.
 */
using System;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts
{
    public interface ICommonServiceIDs
    {
        string ModuleName { get; }
        string ShortModuleName { get; }

        Guid ConnectorServiceId { get; }
        string ConnectorServiceName { get; }

        Guid ConnectorStatusServiceId { get; }
        string ConnectorStatusServiceName { get; }

        Guid ConnectorRuntimeServiceId { get; }
        string ConnectorRuntimeServiceName { get; }

        Guid ConnectorWebServiceId { get; }
        string ConnectorWebServiceName { get; }

        Guid ConnectorTypeId { get; }

        string ConnectorLoggerName { get; }
    }
}
