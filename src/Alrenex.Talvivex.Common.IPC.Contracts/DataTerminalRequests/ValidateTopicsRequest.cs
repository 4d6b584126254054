using System.Collections.Generic;
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts.StatusReceiverRequests;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataTerminalRequests
{
    /// <summary>
    /// Class used for requesting a subscriber topic validation.
    /// </summary>
    [ProtoContract]
    public class ValidateTopicsRequest
    {
        /// <summary>
        /// The requesting user credentials.
        /// </summary>
        [ProtoMember(1)]
        public List<DataTerminalCredentials> Credentials;

        /// <summary>
        /// The required publisher access.
        /// </summary>
        [ProtoMember(2)]
        public DataTopic.AccessType RequiredAccess;

        /// <summary>
        /// The subscriber defined topics.
        /// </summary>
        [ProtoMember(3)]
        public List<SubscriptionTopic> Topics;
    }
}
