using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataSourceRequests
{
    /// <summary>
    /// Class representing a response to a subscription activation request in the IPC domain.
    /// </summary>
    [ProtoContract]
    public class ActivateSubscriptionResponse
    {
        /// <summary>
        /// Gets or sets the result code.
        /// </summary>
        [ProtoMember(1)]
        public int ResultCode { get; set; }
    }
}
