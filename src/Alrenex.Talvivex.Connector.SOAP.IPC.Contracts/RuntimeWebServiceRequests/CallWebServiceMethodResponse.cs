/*
 * Wraps a MethodCallResult, whose output values are string-valued MethodParamValue entries.
 */
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.RuntimeWebServiceRequests
{
    [ProtoContract]
    public class CallWebServiceMethodResponse
    {
        [ProtoMember(1)]
        public MethodCallResult Result { get; set; }
    }
}
