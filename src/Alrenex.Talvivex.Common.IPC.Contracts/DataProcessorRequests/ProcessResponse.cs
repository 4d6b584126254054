/*
 * Reply carrying the output values as a DataValueCollection, the type IDataProcessor.Process
 * returns, while the request sent a List<DataValue>.
 */
using System;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataProcessorRequests
{
    [ProtoBuf.ProtoContract]
    public class ProcessResponse
    {
        [ProtoBuf.ProtoMember(1)]
        public Guid InstanceId { get; set; }
        [ProtoBuf.ProtoMember(2)]
        public DataValueCollection OutputValues { get; set; }

        public static RpcRoute CreateRoute()
        {
            return Common.CreateRoute(Common.TargetIdDataProcessor, Common.DataProcessorOpIdProcess);
        }
    }
}
