/*
 * Wraps the ParseWsdlResult holding the code, message and web services found.
 */
using ProtoBuf;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.RuntimeWebServiceRequests
{
	[ProtoContract]
	public class ParseWsdlResponse
	{
		[ProtoMember(1)]
		public ParseWsdlResult Result { get; set; }
	}
}
