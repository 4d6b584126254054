/*
 * Client-side proxies for web-service records follow the same pattern: build a request object,
 * serialize it, and send it over the injected channel. Every call is tagged with the web-services
 * target id and a per-operation id. The reply is deserialized into the matching response type and
 * a single property is returned. Besides create, read, update, clone and remove, the proxy lists a
 * service's methods, asks the other side to parse a WSDL, and invokes a method with credentials
 * and input values. The channel is the only shared state. A null response becomes null, or false
 * for removal.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Alrenex.Talvivex.Common.IPC;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts;
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.WebServiceRequests;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Client
{
    public interface IWebServicesRpc
    {
        Task<List<WebService>> GetWebServices();
        Task<WebService> GetWebServiceById(int id);
        Task<WebService> AddWebService(WebService webService);
        Task<WebService> UpdateWebService(WebService webService);
        Task<WebService> CloneWebService(int webServiceId);
        Task<bool> RemoveWebService(int id);
        Task<List<Method>> GetWebServiceMethodsAsync(int id);
        Task<ParseWsdlResult> ParseWsdl(string wsdlUrl, List<WsdlPart> wsdlParts, bool followRedirects, bool acceptAnyCertificate);
        Task<MethodCallResult> CallMethod(int webServiceId, int methodId, string username, string password, bool storeCredentials, List<MethodParamValue> inputValues);
    }

    /// <summary>
    /// Holds no state but the channel, and each call builds its own request, so calls do not depend
    /// on one another's order.
    /// </summary>
    public class WebServicesRpc : IWebServicesRpc
    {
        /// <summary>
        /// Set once in the constructor and not null-checked; every operation below uses this one
        /// channel.
        /// </summary>
        private IChannel _channel;

        public WebServicesRpc(IChannel channel)
        {
            _channel = channel;
        }

        public async Task<List<WebService>> GetWebServices()
        {
            var request = Serializer.Serialize(new GetWebServicesRequest());
            var result = Serializer.Deserialize<GetWebServicesResponse>(await _channel.SendAndReceiveAsync(CommonSOAP.TargetIdWebServices, CommonSOAP.OperationIdGetWebServices, request).ConfigureAwait(false));
            // A missing response and a null WebServices list both come back as null.
            return result != null ? result.WebServices : null;
        }

        public async Task<WebService> GetWebServiceById(int id)
        {
            var request = Serializer.Serialize(new GetWebServiceByIdRequest {Id = id});
            var result = Serializer.Deserialize<GetWebServiceByIdResponse>(await _channel.SendAndReceiveAsync(CommonSOAP.TargetIdWebServices, CommonSOAP.OperationIdGetWebServiceById, request).ConfigureAwait(false));
            return result != null ? result.WebService : null;
        }

        public async Task<WebService> AddWebService(WebService webService)
        {
            var request = Serializer.Serialize(new AddWebServiceRequest {WebService = webService});
            var result = Serializer.Deserialize<AddWebServiceResponse>(await _channel.SendAndReceiveAsync(CommonSOAP.TargetIdWebServices, CommonSOAP.OperationIdAddWebService, request).ConfigureAwait(false));
            // The reply's WebService is a deserialized copy, so ids or other values assigned on
            // the far side are seen only on the returned object, not on the argument.
            return result != null ? result.WebService : null;
        }

        public async Task<WebService> UpdateWebService(WebService webService)
        {
            var request = Serializer.Serialize(new UpdateWebServiceRequest {WebService = webService});
            var result = Serializer.Deserialize<UpdateWebServiceResponse>(await _channel.SendAndReceiveAsync(CommonSOAP.TargetIdWebServices, CommonSOAP.OperationIdUpdateWebService, request).ConfigureAwait(false));
            // The update reads UpdatedWebService and the clone reads ClonedWebService, so each
            // response type uses its own property name.
            return result != null ? result.UpdatedWebService : null;
        }

        public async Task<WebService> CloneWebService(int webServiceId)
        {
            var request = Serializer.Serialize(new CloneWebServiceRequest {WebServiceId = webServiceId});
            var result = Serializer.Deserialize<CloneWebServiceResponse>(await _channel.SendAndReceiveAsync(CommonSOAP.TargetIdWebServices, CommonSOAP.OperationIdCloneWebService, request).ConfigureAwait(false));
            return result != null ? result.ClonedWebService : null;
        }

        public async Task<bool> RemoveWebService(int id)
        {
            var request = Serializer.Serialize(new RemoveWebServiceRequest {Id = id});
            var result = Serializer.Deserialize<RemoveWebServiceResponse>(await _channel.SendAndReceiveAsync(CommonSOAP.TargetIdWebServices, CommonSOAP.OperationIdRemoveWebService, request).ConfigureAwait(false));
            // False covers both a missing response and Success being false.
            return result != null && result.Success;
        }

        public async Task<List<Method>> GetWebServiceMethodsAsync(int id)
        {
            var request = Serializer.Serialize(new GetWebServiceMethodsRequest {Id = id});
            // Although this returns Method records, it goes to the web-services target rather than
            // the methods target, and the id is the web service's.
            var result = Serializer.Deserialize<GetWebServiceMethodsResponse>(await _channel.SendAndReceiveAsync(CommonSOAP.TargetIdWebServices, CommonSOAP.OperationIdGetWebServiceMethods, request).ConfigureAwait(false));
            return result != null ? result.Methods : null;
        }

        public async Task<ParseWsdlResult> ParseWsdl(string wsdlUrl, List<WsdlPart> wsdlParts, bool followRedirects, bool acceptAnyCertificate)
        {
            // The URL, the parts list and both flags are copied into the request unchanged; the
            // parsing itself happens wherever the channel delivers the request.
            var request = Serializer.Serialize(new ParseWsdlRequest {WsdlUrl = wsdlUrl, WsdlParts = wsdlParts, FollowRedirects = followRedirects, AcceptAnyCertificate = acceptAnyCertificate});
            var result = Serializer.Deserialize<ParseWsdlResponse>(await _channel.SendAndReceiveAsync(CommonSOAP.TargetIdWebServices, CommonSOAP.OperationIdParseWsdl, request).ConfigureAwait(false));
            return result != null ? result.Result : null;
        }

        public async Task<MethodCallResult> CallMethod(int webServiceId, int methodId, string username, string password, bool storeCredentials, List<MethodParamValue> inputValues)
        {
            // Username, password and the storeCredentials flag are placed in the same serialized
            // payload as the ids and input values.
            var request = Serializer.Serialize(new CallMethodRequest {WebServiceId = webServiceId, MethodId = methodId, Username = username, Password = password, StoreCredentials = storeCredentials, InputValues = inputValues});
            // The operation id here is OperationIdCallWebServiceMethod, whose name differs from
            // this method's name.
            var result = Serializer.Deserialize<CallMethodResponse>(await _channel.SendAndReceiveAsync(CommonSOAP.TargetIdWebServices, CommonSOAP.OperationIdCallWebServiceMethod, request).ConfigureAwait(false));
            // The caller gets null when nothing comes back, and otherwise whatever Result holds,
            // which may itself be null.
            return result != null ? result.Result : null;
        }
    }
}
