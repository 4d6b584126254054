/*
 * Protobuf contract for one subscription, holding its Guid id, the subscriber's name and
 * connection descriptor, its status with a message, and the list of credentials tied to it. The
 * credentials use the same type as the terminal validation result.
 */
namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    using System;
    using System.Collections.Generic;
    using ProtoBuf;

    [ProtoContract]
    public class DataSubscription
    {
        [ProtoMember(1)]
        public Guid SubscriptionId { get; set; }
        [ProtoMember(2)]
        public string SubscriberName { get; set; }
        [ProtoMember(3)]
        public string ConnectionDescriptor { get; set; }
        [ProtoMember(4)]
        public DataTerminalStatusType Status { get; set; }
        [ProtoMember(5)]
        public string StatusMessage { get; set; }
        [ProtoMember(6)]
        public List<DataTerminalCredentials> RequiredCredentials { get; set; }
    }
}
