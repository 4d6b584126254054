/*
 * Keep-alive message listing active client ids; ActiveClientIds is a public field, which
 * protobuf-net serializes like a property.
 */
using System.Collections.Generic;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataSinkRequests
{
    [ProtoBuf.ProtoContract]
    public class KeepAliveRequest
    {
        [ProtoBuf.ProtoMember(1)]
        public List<uint> ActiveClientIds;
    }
}
