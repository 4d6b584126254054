/*
 * Message with no data whose only member builds the data-sink KeepAlive route, since
 * KeepAliveRequest defines no route of its own.
 */
namespace Alrenex.Talvivex.Common.IPC.Contracts.DataSinkRequests
{
    [ProtoBuf.ProtoContract]
    public class KeepAliveResponse
    {
        public static RpcRoute CreateRoute()
        {
            return Common.CreateRoute(Common.TargetIdDataSink, Common.DataSinkOpIdKeepAlive);
        }
    }
}
