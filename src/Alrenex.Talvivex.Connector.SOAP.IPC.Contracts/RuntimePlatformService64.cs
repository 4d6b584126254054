/*
 * Names the runtime platform operations. Their ushort values are the CommonSOAP constants, so a
 * member converts straight to the operation id.
 */
namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts
{
    /// <summary>
    /// Operation ids of the runtime platform service target (CommonSOAP.TargetIdPlatformService).
    /// </summary>
    public class RuntimePlatformService64
    {
        /// <summary>
        /// The ushort base type matches the constants, so a cast gives the id to send.
        /// </summary>
        public enum Operations : ushort
        {
            ParseWsdl = CommonSOAP.OpIdRuntimeParseWsdl,
            CallWebServiceMethod = CommonSOAP.OpIdRuntimeCallWebServiceMethod,
            CreateEndpoint = CommonSOAP.OpIdRuntimeCreateEndpoint,
            KeepEndpointAlive = CommonSOAP.OpIdRuntimeKeepEndpointAlive,
            CallEndpointMethod = CommonSOAP.OpIdRuntimeCallEndpointMethod,
            DestroyEndpoint = CommonSOAP.OpIdRuntimeDestroyEndpoint
        }
    }
}
