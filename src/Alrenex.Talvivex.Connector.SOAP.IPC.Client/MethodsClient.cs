/*
 * Client-side proxies for method records: each call wraps its arguments in a request object,
 * serializes it, and sends it over the injected channel. Every call is tagged with the methods
 * target id and its own operation id. The reply is deserialized into the matching response type
 * and one property is unwrapped from it. The only state is the channel, which is set in the
 * constructor and shared by every call. A response that deserializes to null yields null, or false
 * for removal.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Alrenex.Talvivex.Common.IPC;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts;
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.MethodRequests;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Client
{
    /// <summary>
    /// Each member's task completes with the payload unwrapped from its response type, or with null
    /// or false when no response object comes back.
    /// </summary>
    public interface IMethodsRpc
    {
        Task<List<Method>> GetMethods();
        Task<Method> GetMethodById(int id);
        Task<Method> AddMethod(Method method);
        Task<Method> UpdateMethod(Method method);
        Task<Method> CloneMethod(int methodId);
        Task<bool> RemoveMethod(int id);
    }

    public class MethodsRpc : IMethodsRpc
    {
        /// <summary>
        /// Assigned only in the constructor and never null-checked, so a null channel fails on the
        /// first request rather than at construction.
        /// </summary>
        private IChannel _channel;

        public MethodsRpc(IChannel channel)
        {
            _channel = channel;
        }

        public async Task<List<Method>> GetMethods()
        {
            var request = Serializer.Serialize(new GetMethodsRequest());
            // The target id picks the method handler and the operation id picks the action;
            // ConfigureAwait(false) lets deserialization continue without the caller's
            // synchronization context.
            var result = Serializer.Deserialize<GetMethodsResponse>(await _channel.SendAndReceiveAsync(CommonSOAP.TargetIdMethods, CommonSOAP.OperationIdGetMethods, request).ConfigureAwait(false));
            // A missing response and a response whose list is null both reach the caller as null.
            return result != null ? result.Methods : null;
        }

        public async Task<Method> GetMethodById(int id)
        {
            var request = Serializer.Serialize(new GetMethodByIdRequest {Id = id});
            var result = Serializer.Deserialize<GetMethodByIdResponse>(await _channel.SendAndReceiveAsync(CommonSOAP.TargetIdMethods, CommonSOAP.OperationIdGetMethodById, request).ConfigureAwait(false));
            return result != null ? result.Method : null;
        }

        public async Task<Method> AddMethod(Method method)
        {
            var request = Serializer.Serialize(new AddMethodRequest {Method = method});
            var result = Serializer.Deserialize<AddMethodResponse>(await _channel.SendAndReceiveAsync(CommonSOAP.TargetIdMethods, CommonSOAP.OperationIdAddMethod, request).ConfigureAwait(false));
            // The returned object is the deserialized copy from the response, not the instance
            // passed in, so values filled in on the other side appear only on the result.
            return result != null ? result.Method : null;
        }

        public async Task<Method> UpdateMethod(Method method)
        {
            var request = Serializer.Serialize(new UpdateMethodRequest {Method = method});
            var result = Serializer.Deserialize<UpdateMethodResponse>(await _channel.SendAndReceiveAsync(CommonSOAP.TargetIdMethods, CommonSOAP.OperationIdUpdateMethod, request).ConfigureAwait(false));
            // The result is read from UpdatedMethod rather than a Method property, unlike the add
            // and get responses.
            return result != null ? result.UpdatedMethod : null;
        }

        public async Task<Method> CloneMethod(int methodId)
        {
            var request = Serializer.Serialize(new CloneMethodRequest {MethodId = methodId});
            var result = Serializer.Deserialize<CloneMethodResponse>(await _channel.SendAndReceiveAsync(CommonSOAP.TargetIdMethods, CommonSOAP.OperationIdCloneMethod, request).ConfigureAwait(false));
            // Only the source id is sent; the new record comes back whole in ClonedMethod.
            return result != null ? result.ClonedMethod : null;
        }

        public async Task<bool> RemoveMethod(int id)
        {
            var request = Serializer.Serialize(new RemoveMethodRequest {Id = id});
            var result = Serializer.Deserialize<RemoveMethodResponse>(await _channel.SendAndReceiveAsync(CommonSOAP.TargetIdMethods, CommonSOAP.OperationIdRemoveMethod, request).ConfigureAwait(false));
            // The short-circuit returns false both when nothing came back and when Success is
            // false, so the caller cannot tell the two cases apart.
            return result != null && result.Success;
        }
    }
}
