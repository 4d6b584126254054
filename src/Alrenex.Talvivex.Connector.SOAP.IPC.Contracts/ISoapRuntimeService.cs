/*
 * Declares an asynchronous contract for SOAP endpoints that live across calls: one method builds
 * an endpoint from a WSDL location, its parts, and authentication and connection options, and the
 * other three act on an endpoint by its Guid.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts
{
	public interface ISoapRuntimeService
	{
		Task<CreateSoapEndpointResult> CreateEndpointAsync(string wsdlUrl, List<WsdlPart> wsdlParts, WebService.AuthenticationType authentication, string username, string password, string oauthAuthorizationUrl, string oauthClientId, string oauthClientSecret, bool followRedirects, bool acceptInvalidCertificates, bool enableCallLogs);
		/// <summary>
		/// Arguments are keyed by property name and carry typed DataValue objects rather than plain
		/// strings.
		/// </summary>
		Task<SoapEndpointMethodCallResult> CallEndpointMethodAsync(Guid endpointId, string serviceName, string methodName, Dictionary<string, DataValue> valuesByPropertyName);
		Task KeepSoapEndpointAliveAsync(Guid endpointId);
		Task DestroySoapEndpointAsync(Guid endpointId);
	}
}
