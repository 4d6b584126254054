/*
 * Enums whose values are the shared ushort ids, under names a dispatcher can switch on. Targets
 * come from both the common contracts and CommonSOAP.
 */
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts;
using CommonIds = Alrenex.Talvivex.Common.IPC.Contracts.Common;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Server
{
    // The target and operation ids of CommonSOAP (and Common) under the enum names the dispatchers use.

    public enum TargetId : ushort
    {
        /// <summary>
        /// The first three targets use ids from the common contracts; the last two use
        /// SOAP-specific ids.
        /// </summary>
        DataTerminalDispatch = CommonIds.TargetIdDataTerminal,
        DataSinkDispatch = CommonIds.TargetIdDataSink,
        ProjectServiceDispatch = CommonIds.TargetIdProject,
        WebServicesDispatch = CommonSOAP.TargetIdWebServices,
        /// <summary>
        /// Topics are dispatched under the methods target id, because a topic is a stored method.
        /// </summary>
        TopicsDispatch = CommonSOAP.TargetIdMethods
    }

    /// <summary>
    /// The operation ids here are the method operation ids of CommonSOAP.
    /// </summary>
    public enum TopicServiceOperation : ushort
    {
        GetMethods = CommonSOAP.OperationIdGetMethods,
        GetMethodById = CommonSOAP.OperationIdGetMethodById,
        AddMethod = CommonSOAP.OperationIdAddMethod,
        UpdateMethod = CommonSOAP.OperationIdUpdateMethod,
        RemoveMethod = CommonSOAP.OperationIdRemoveMethod,
        CloneMethod = CommonSOAP.OperationIdCloneMethod
    }

    public enum WebServiceServiceOperation : ushort
    {
        GetWebServices = CommonSOAP.OperationIdGetWebServices,
        GetWebServiceById = CommonSOAP.OperationIdGetWebServiceById,
        AddWebService = CommonSOAP.OperationIdAddWebService,
        UpdateWebService = CommonSOAP.OperationIdUpdateWebService,
        RemoveWebService = CommonSOAP.OperationIdRemoveWebService,
        CloneWebService = CommonSOAP.OperationIdCloneWebService,
        /// <summary>
        /// Uses OperationIdParseWsdl, which is a different constant from the runtime's
        /// OpIdRuntimeParseWsdl.
        /// </summary>
        ParseWsdl = CommonSOAP.OperationIdParseWsdl,
        GetWebServiceMethods = CommonSOAP.OperationIdGetWebServiceMethods,
        /// <summary>
        /// The enum name CallMethod maps to the constant OperationIdCallWebServiceMethod.
        /// </summary>
        CallMethod = CommonSOAP.OperationIdCallWebServiceMethod
    }
}
