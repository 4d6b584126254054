using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts
{
    // THis class is to return info about result of calling method (from SOAP connector via RPC)

    [ProtoContract]
    public class MethodCallResult
    {
        [ProtoMember(1)]
        public int ResultCode { get; set; }
        [ProtoMember(2)]
        public string ResultMessage { get; set; }
        /// <summary>
        /// The outputs are the textual values of the out and result parameters.
        /// </summary>
        [ProtoMember(3)]
        public List<MethodParamValue> OutputValues { get; set; }
    }
}
