using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataTerminalRequests
{
    /// <summary>
    /// Class used as response to topic validation requests.
    /// </summary>
    [ProtoContract]
    public class ValidateTopicsResponse
    {
        /// <summary>
        /// The validation result.
        /// </summary>
        [ProtoMember(1)]
        public DataTerminalValidationResult Result;
    }
}
