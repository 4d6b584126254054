/*
 * Protobuf reply carrying a list of fields with an outcome code and message; a new instance
 * reports Success until the code is set otherwise.
 */
using System.Collections.Generic;
using ProtoBuf; 

namespace Alrenex.Talvivex.Connector.CSV.IPC.Contracts
{
    [ProtoContract]
    public class FieldsResult
    {
        [ProtoMember(1)]
        public ResultCodeType ResultCode { get; set; } = ResultCodeType.Success;

        [ProtoMember(2)]
        public string ResultMessage { get; set; }

        [ProtoMember(3)]
        public List<Field> Fields { get; set; }

        public enum ResultCodeType
        {
            Success,
            Failure,
            CredentialsRequired
        }
    }
}
