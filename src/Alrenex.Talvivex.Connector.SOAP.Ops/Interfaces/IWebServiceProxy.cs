/*
 * Describes a proxy for one web service. It is initialized from WSDL parts and connection flags,
 * exposes its id, name and operational state, checks credentials, and calls a named method on a
 * binding with input values keyed by property name.
 */
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Connector.SOAP.Ops.Interfaces
{
    public interface IWebServiceProxy
    {
        Task InitAsync(List<WsdlPart> wsdlParts, bool followRedirects, bool acceptInvalidCertificates, bool enableCallLogs);
        int WebServiceId { get; }
        string Name { get; }
        bool IsOperational { get; }
        void SetCallStatus(bool connected);
        bool ValidateCredentials(string username, string password);
        Task<SoapEndpointMethodCallResult> CallEndpointMethodAsync(string webServiceBindingName, string methodName, Dictionary<string, DataValue> valuesByPropertyName);
    }
}
