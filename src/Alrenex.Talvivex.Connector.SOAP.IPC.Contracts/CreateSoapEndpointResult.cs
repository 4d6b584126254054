using System;
using System.Linq;
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts
{
    // THis class is to return info about creation of endpoint from SOAP connector via RPC

    [ProtoContract]
    public class CreateSoapEndpointResult
    {
        /// <summary>
        /// Proto tag numbers are the wire format. Renumbering a tag breaks peers that were built
        /// against the old tags.
        /// </summary>
        [ProtoMember(1)]
        public Guid EndpointId { get; set; }
        [ProtoMember(2)]
        public int ResultCode { get; set; }
        [ProtoMember(3)]
        public string ResultMessage { get; set; }
    }
}
