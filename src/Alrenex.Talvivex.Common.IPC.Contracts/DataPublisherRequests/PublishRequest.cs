/*
 * Message that pushes a list of values for one subscription of one subscriber, with lower-case
 * property names; its route is the data-sink ReceiveData pair that ReceiveDataRequest also uses.
 */
namespace Alrenex.Talvivex.Common.IPC.Contracts.DataPublisherRequests
{
    [ProtoBuf.ProtoContract]
    public class PublishRequest
    {
        [ProtoBuf.ProtoMember(1)]
        public System.Guid subscriberId { get; set; }
        [ProtoBuf.ProtoMember(2)]
        public System.Guid subscriptionId { get; set; }
        [ProtoBuf.ProtoMember(3)]
        public System.Collections.Generic.List<DataValue> values { get; set; }

        /// <summary>
        /// Create the RpcRoute for this request.
        /// </summary>
        public static RpcRoute CreateRoute()
        {
            // Both the target and the operation come from the data-sink constants in Common.
            return Common.CreateRoute(Common.TargetIdDataSink, Common.DataSinkOpIdReceiveData);            
        }
    }
}
