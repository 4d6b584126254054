/*
 * Returns the methods as a List of Method in a public field under tag 1.
 */
using System.Collections.Generic;
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.WebServiceRequests
{
    [ProtoContract]
    public class GetWebServiceMethodsResponse
    {
        [ProtoMember(1)]
		public List<Method> Methods;
    }
}
