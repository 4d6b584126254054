using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts
{
    // THis class is to return info about result of calling method (from SOAP endpoints)

    [ProtoContract]
    public class SoapEndpointMethodCallResult
    {
        [ProtoMember(1)]
        public int ResultCode { get; set; }
        [ProtoMember(2)]
        public string ResultMessage { get; set; }
        /// <summary>
        /// Outputs are keyed by property name. A null dictionary is possible when nothing was
        /// returned.
        /// </summary>
        [ProtoMember(3)]
        public Dictionary<string, DataValue> OutputValues { get; set; }
    }
}
