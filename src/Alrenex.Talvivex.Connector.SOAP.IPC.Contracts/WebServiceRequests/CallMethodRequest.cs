/*
 * Calls a stored method, picked by web service ID and method ID. It carries a username, password
 * and a store-credentials flag, and passes inputs as MethodParamValue entries. It defines no
 * CreateRoute.
 */
using System.Collections.Generic;
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.WebServiceRequests
{
    [ProtoContract]
    public class CallMethodRequest
    {
        [ProtoMember(1)]
        public int WebServiceId { get; set; }
        [ProtoMember(2)]
        public int MethodId { get; set; }
        [ProtoMember(3)]
        public string Username { get; set; }
        [ProtoMember(4)]
        public string Password { get; set; }
        [ProtoMember(5)]
        public bool StoreCredentials { get; set; }
        [ProtoMember(6)]
        public List<MethodParamValue> InputValues { get; set; }
    }
}
