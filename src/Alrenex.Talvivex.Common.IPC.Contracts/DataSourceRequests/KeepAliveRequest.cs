using System;
using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataSourceRequests
{
    /// <summary>
    /// Class representing a subscriber keep alive indication where null is no indication.
    /// </summary>
    [ProtoContract]
    public class KeepAliveRequest
    {
        /// <summary>
        /// Gets or sets the active subscription identifiers.
        /// </summary>
        [ProtoMember(1)]
        public System.Collections.Generic.List<Guid> ActiveSubscriptionIds;
    }
}
