/*
 * Task-based contract for managing stored web services and their methods, parsing WSDL and making
 * test calls. Records travel as the IPC contract types.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.Api.Interfaces
{
    /// <summary>
    /// The stored web services, their methods, WSDL parsing and test calls.
    /// </summary>
    public interface IWebServiceService
    {
        Task<List<WebService>> GetWebServicesAsync();
        Task<WebService> GetWebServiceByIdAsync(int id);
        Task<WebService> AddWebServiceAsync(WebService webService);
        Task<WebService> UpdateWebServiceAsync(WebService webService);
        Task<WebService> CloneWebServiceAsync(int webServiceId);
        Task<bool> RemoveWebServiceAsync(int id);
        Task<List<Method>> GetWebServiceMethodsAsync(int webServiceId);
        /// <summary>
        /// Takes the WSDL address together with WSDL parts, and flags for following redirects and
        /// accepting any certificate.
        /// </summary>
        Task<ParseWsdlResult> ParseWsdlAsync(string wsdlUrl, List<WsdlPart> wsdlParts, bool followRedirects, bool acceptAnyCertificate);
        /// <summary>
        /// Credentials are passed with each call, along with a flag that says whether to store
        /// them.
        /// </summary>
        Task<MethodCallResult> CallMethodAsync(int webServiceId, int methodId, string username, string password, bool storeCredentials, List<MethodParamValue> inputValues);
    }
}
