/*
 * Returns the number of validation errors together with the list of credentials required, as
 * protobuf fields 1 and 2.
 */
namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    using System.Collections.Generic;
    using ProtoBuf;

    [ProtoContract]
    public class DataTerminalValidationResult
    {
        [ProtoMember(1)]
        public int ErrorCount { get; set; }
        [ProtoMember(2)]
        public List<DataTerminalCredentials> RequiredCredentials { get; set; }
    }
}
