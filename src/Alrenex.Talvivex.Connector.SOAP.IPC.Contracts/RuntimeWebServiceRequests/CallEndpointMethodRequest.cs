/*
 * Calls a method on an endpoint identified by Guid, such as the EndpointId a
 * CreateSoapEndpointResult returns. It names the service and method as strings and passes inputs
 * as DataValue objects keyed by property name. It carries no WSDL or credentials of its own.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.RuntimeWebServiceRequests
{
    [ProtoContract]
    public class CallEndpointMethodRequest
    {
        [ProtoMember(1)]
        public Guid EndpointId { get; set; }
        [ProtoMember(2)]
        public string ServiceName { get; set; }
        [ProtoMember(3)]
        public string MethodName { get; set; }
        [ProtoMember(4)]
        public Dictionary<string, DataValue> ValuesByPropertyName { get; set; }
    }
}
