/*
 * Reply form of PublishRequest that drops the subscriber id, keeps the subscription id and values,
 * and uses the same data-sink ReceiveData route.
 */
namespace Alrenex.Talvivex.Common.IPC.Contracts.DataPublisherRequests
{
    [ProtoBuf.ProtoContract]
    public class PublishResponse
    {
        [ProtoBuf.ProtoMember(1)]
        public System.Guid subscriptionId { get; set; }
        [ProtoBuf.ProtoMember(2)]
        public System.Collections.Generic.List<DataValue> values { get; set; }

        /// <summary>
        /// Create the RpcRoute for this response.
        /// </summary>
        public static RpcRoute CreateRoute()
        {
            return Common.CreateRoute(Common.TargetIdDataSink, Common.DataSinkOpIdReceiveData);
        }
    }
}
