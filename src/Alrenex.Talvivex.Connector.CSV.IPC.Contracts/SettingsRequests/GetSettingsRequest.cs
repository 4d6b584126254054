/*
 * Carries a settings read between processes as protobuf-net messages: an empty request and a reply
 * holding one Settings value, each able to build the route it is sent on.
 */
using Alrenex.Talvivex.Common.IPC.Contracts;
using ProtoBuf;

namespace Alrenex.Talvivex.Connector.CSV.IPC.Contracts.SettingsRequests
{
    [ProtoContract]
    public class GetSettingsRequest
    {
        /// <summary>
        /// Target 13 with operation 1; the response below uses the same route.
        /// </summary>
        public static RpcRoute CreateRoute()
        {
            return CommonCSV.CreateRoute(CommonCSV.TargetIdSettings, CommonCSV.OpIdGetSettings);
        }
    }

    [ProtoContract]
    public class GetSettingsResponse
    {
        /// <summary>
        /// Member number 1 is the key on the wire, so sender and receiver must both use it;
        /// renumbering breaks exchange with a peer still using 1.
        /// </summary>
        [ProtoMember(1)]
        public Settings Settings;

        public static RpcRoute CreateRoute()
        {
            return CommonCSV.CreateRoute(CommonCSV.TargetIdSettings, CommonCSV.OpIdGetSettings);
        }
    }
}
