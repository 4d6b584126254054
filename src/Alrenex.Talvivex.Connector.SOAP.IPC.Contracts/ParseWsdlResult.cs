/*
 * Outcome of a WSDL parse: a numeric result code, a message and the list of WebService contracts
 * found.
 */
using System.Collections.Generic;
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts
{
    [ProtoContract]
    public class ParseWsdlResult
    {
        [ProtoMember(1)]
        public int ResultCode { get; set; }
        [ProtoMember(2)]
        public string ResultMessage { get; set; }
        [ProtoMember(3)]
        public List<WebService> WebServices { get; set; }
    }
}
