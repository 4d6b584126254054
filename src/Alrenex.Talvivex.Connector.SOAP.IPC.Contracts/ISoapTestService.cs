/*
 * Declares an asynchronous contract for one-off SOAP checks that keep no endpoint between calls:
 * each method receives the WSDL location, its parts and the connection options again.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts
{
	public interface ISoapTestService
	{
		Task<ParseWsdlResult> ParseWsdlAsync(String wsdlUrl, List<WsdlPart> wsdlParts, Boolean followRedirects, Boolean acceptAnyCertificate);
		/// <summary>
		/// Unlike the runtime contract, input values here are plain strings keyed by name.
		/// </summary>
		Task<MethodCallResult> CallWebServiceMethodAsync(String wsdlUrl, List<WsdlPart> wsdlParts, String serviceName, String methodName, Dictionary<String, String> inputValues, WebService.AuthenticationType authentication, String username, String password, String oauthAuthorizationUrl, String oauthClientId, String oauthClientSecret, Boolean followRedirects, Boolean acceptInvalidCertificates, Boolean enableCallLogs);
	}
}
