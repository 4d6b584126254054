/*
 * Request that feeds a batch of input values to one processor instance on the Process route, with
 * the values sent as a plain list under tag 2.
 */
using System;
using System.Collections.Generic;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataProcessorRequests
{
    [ProtoBuf.ProtoContract]
    public class ProcessRequest
    {
        [ProtoBuf.ProtoMember(1)]
        public Guid InstanceId { get; set; }
        [ProtoBuf.ProtoMember(2)]
        public List<DataValue> InputValues { get; set; }

        public static RpcRoute CreateRoute()
        {
            return Common.CreateRoute(Common.TargetIdDataProcessor, Common.DataProcessorOpIdProcess);
        }
    }
}
