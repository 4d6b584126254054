/*
 * Implements ICommonServiceIDs with getters that read CommonCSV64 on every access. The instance
 * therefore holds no state of its own.
 */
using System;
using Alrenex.Talvivex.Connector.CSV.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.CSV.Core;

/// <summary>
/// Provides the 64-bit set of names and IDs by reading every member straight from CommonCSV64.
/// </summary>
public class ServiceIds64bit : ICommonServiceIDs
{
	public string ModuleName { get { return CommonCSV64.ModuleName; } }
	public string ShortModuleName { get { return CommonCSV64.ShortModuleName; } }

	/// <summary>
	/// Service removes leftover endpoint entries for ConnectorServiceId and ConnectorWebServiceId
	/// at start. It retries the web one for up to ten tries on stop.
	/// </summary>
	public Guid ConnectorServiceId { get { return CommonCSV64.ConnectorServiceId; } }
	public string ConnectorServiceName { get { return CommonCSV64.ConnectorServiceName; } }

	public Guid ConnectorStatusServiceId { get { return CommonCSV64.ConnectorStatusServiceId; } }
	public string ConnectorStatusServiceName { get { return CommonCSV64.ConnectorStatusServiceName; } }

	public Guid ConnectorWebServiceId { get { return CommonCSV64.ConnectorWebServiceId; } }
	public string ConnectorWebServiceName { get { return CommonCSV64.ConnectorWebServiceName; } }

	public Guid ConnectorTypeId { get { return CommonCSV64.ConnectorTypeId; } }
	public string ConnectorLoggerName { get { return CommonCSV64.ConnectorLoggerName; } }
}
