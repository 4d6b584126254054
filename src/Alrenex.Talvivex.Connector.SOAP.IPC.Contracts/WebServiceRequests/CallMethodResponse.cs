/*
 * Wraps a MethodCallResult with a code, a message and output values.
 */
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.WebServiceRequests
{
    [ProtoContract]
    public class CallMethodResponse
    {
        [ProtoMember(1)]
		public MethodCallResult Result { get; set; }
    }
}
