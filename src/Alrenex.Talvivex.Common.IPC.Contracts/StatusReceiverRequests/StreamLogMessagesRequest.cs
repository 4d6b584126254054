/*
 * Protobuf message sending a batch of LogMessage entries in field 1 to the status receiver's
 * stream-log-messages operation, so many entries travel in one call.
 */
using System.Collections.Generic;
using ProtoBuf;
using ProtoBuf.Meta;

namespace Alrenex.Talvivex.Common.IPC.Contracts.StatusReceiverRequests
{
    [ProtoContract]
    public class StreamLogMessagesRequest
    {
        public static RpcRoute CreateRoute() => Common.CreateRoute(
            targetId: Common.TargetIdStatusReceiver, 
            operationId: Common.StatusReceiverOpIdStreamLogMessages);

        [ProtoMember(1)]
        public List<LogMessage> logMessages { get; set; }


    }
}
