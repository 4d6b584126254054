/*
 * Wraps a ParseWsdlResult with a code, a message and the web services found.
 */
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.WebServiceRequests
{
	[ProtoContract]
	public class ParseWsdlResponse
	{
		[ProtoMember(1)]
		public ParseWsdlResult Result { get; set; }
	}
}
