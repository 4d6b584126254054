/*
 * Implements ICommonServiceIDs by returning the matching CommonSOAP64 constant from each property,
 * so Service works with one fixed set of 64-bit ids and names.
 */
using System;
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.Core;

public class ServiceIds64bit : ICommonServiceIDs
{
	public string ModuleName { get { return CommonSOAP64.ModuleName; } }
	public string ShortModuleName { get { return CommonSOAP64.ShortModuleName; } }

	public Guid ConnectorServiceId { get { return CommonSOAP64.ConnectorServiceId; } }
	public string ConnectorServiceName { get { return CommonSOAP64.ConnectorServiceName; } }

	public Guid ConnectorStatusServiceId { get { return CommonSOAP64.ConnectorStatusServiceId; } }
	public string ConnectorStatusServiceName { get { return CommonSOAP64.ConnectorStatusServiceName; } }
	
	/// <summary>
	/// Service removes the entries for this id and for ConnectorRuntimeServiceId from its endpoint
	/// registry, both at start-up and again in Stop.
	/// </summary>
	public Guid ConnectorWebServiceId { get { return CommonSOAP64.ConnectorWebServiceId; } }
	public string ConnectorWebServiceName { get { return CommonSOAP64.ConnectorWebServiceName; } }

	public Guid ConnectorTypeId { get { return CommonSOAP64.ConnectorTypeId; } }
	/// <summary>
	/// Service passes this name to ConnectorTelemetry when it builds the main logger.
	/// </summary>
	public string ConnectorLoggerName { get { return CommonSOAP64.ConnectorLoggerName; } }

	public Guid ConnectorRuntimeServiceId { get { return CommonSOAP64.ConnectorRuntimeServiceId; } }
	public string ConnectorRuntimeServiceName { get { return CommonSOAP64.ConnectorRuntimeServiceName; } }
}
