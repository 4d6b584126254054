/*
 * Asks for one Method by its int ID. CreateRoute gives target 13, operation 2, shared with
 * GetMethodByIdResponse.
 */
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.MethodRequests
{
    [ProtoContract]
    public class GetMethodByIdRequest
    {
        public static RpcRoute CreateRoute()
        {
            return CommonSOAP.CreateRoute(CommonSOAP.TargetIdMethods, CommonSOAP.OperationIdGetMethodById);
        }

        [ProtoMember(1)]
        public int Id { get; set; }
    }
}
