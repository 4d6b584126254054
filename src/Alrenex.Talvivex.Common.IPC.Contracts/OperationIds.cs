/*
 * Gives the shared target and operation ids several views as ushort enums whose members take their
 * values straight from constants on Common. Changing one Common constant moves every enum member
 * that uses it at once. Pairs such as DataSinkOperationId and DataSinkOperation, or
 * DataProcessorOperationId and DataProcessorOperation, carry the same numbers under different
 * names. Two such enums cannot be compared directly and need a cast to ushort first.
 */
namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    // The target and operation ids of Common under the enum names the clients and dispatchers use.

    public enum OperationTargetId : ushort
    {
        /// <summary>
        /// Each initializer must be a compile-time constant that fits in ushort, or the build
        /// fails. Enums allow duplicate values, so two targets that share one constant would not be
        /// caught here.
        /// </summary>
        DataSinkServiceId = Common.TargetIdDataSink,
        DataProcessorServiceId = Common.TargetIdDataProcessor,
        DataSinkClientId = Common.TargetIdDataSinkClient
    }

    /// <summary>
    /// Holds only DataSinkClient, which has the same number as OperationTargetId.DataSinkClientId.
    /// </summary>
    public enum RpcTargets : ushort
    {
        DataSinkClient = Common.TargetIdDataSinkClient
    }

    public enum DataSinkOperationId : ushort
    {
        /// <summary>
        /// Uses the same four constants as DataSinkOperation below, so a value cast from one enum
        /// to the other keeps its meaning.
        /// </summary>
        BeginReceiveOperation = Common.DataSinkOpIdBeginReceive,
        ReceiveDataOperation = Common.DataSinkOpIdReceiveData,
        EndReceiveOperation = Common.DataSinkOpIdEndReceive,
        KeepAliveOperation = Common.DataSinkOpIdKeepAlive
    }

    public enum DataSinkOperation : ushort
    {
        BeginReceive = Common.DataSinkOpIdBeginReceive,
        ReceiveData = Common.DataSinkOpIdReceiveData,
        EndReceive = Common.DataSinkOpIdEndReceive,
        KeepAlive = Common.DataSinkOpIdKeepAlive
    }

    public enum DataSinkClientOperationId : ushort
    {
        /// <summary>
        /// Matches DataSinkClientOperation member for member, drawing on the same two constants.
        /// </summary>
        AckWriteOperation = Common.OpIdDataSinkClientWriteAckNack,
        AckNakWriteWithValuesOperation = Common.OpIdDataSinkClientWriteAckNackWithValues
    }

    public enum DataSinkClientOperation : ushort
    {
        AckNackWrite = Common.OpIdDataSinkClientWriteAckNack,
        AckNackWriteWithValues = Common.OpIdDataSinkClientWriteAckNackWithValues
    }

    public enum DataProcessorOperationId : ushort
    {
        CreateOperation = Common.DataProcessorOpIdCreate,
        DeleteOperation = Common.DataProcessorOpIdDelete,
        /// <summary>
        /// DeleteAll exists only in this enum. DataProcessorOperation has no member for it, so
        /// casting this id to that enum gives an unnamed value.
        /// </summary>
        DeleteAllOperation = Common.DataProcessorOpIdDeleteAll,
        UpdateOperation = Common.DataProcessorOpIdUpdate,
        BeginProcessing = Common.DataProcessorOpIdBeginProcessing,
        ProcessOperation = Common.DataProcessorOpIdProcess,
        KeepProcessingAlive = Common.DataProcessorOpIdKeepProcessingAlive,
        EndProcessing = Common.DataProcessorOpIdEndProcessing,
        GetInputs = Common.DataProcessorOpIdGetInputs
    }

    public enum DataProcessorOperation : ushort
    {
        CreateProcessor = Common.DataProcessorOpIdCreate,
        DeleteProcessor = Common.DataProcessorOpIdDelete,
        /// <summary>
        /// The same id as UpdateOperation in DataProcessorOperationId, under a different name.
        /// </summary>
        UpdateProcessorInputs = Common.DataProcessorOpIdUpdate,
        BeginProcessing = Common.DataProcessorOpIdBeginProcessing,
        Process = Common.DataProcessorOpIdProcess,
        KeepProcessingAlive = Common.DataProcessorOpIdKeepProcessingAlive,
        EndProcessing = Common.DataProcessorOpIdEndProcessing,
        GetInputs = Common.DataProcessorOpIdGetInputs
    }

    public enum DataSourceOperationIds : ushort
    {
        Subscribe = Common.DataSourceOpIdSubscribe,
        UnsubscribeSubscription = Common.DataSourceOpIdUnsubscribeSubscription,
        UnsubscribeSubscriber = Common.DataSourceOpIdUnsubscribeSubscriber,
        ActivateSubscription = Common.DataSourceOpIdActivateSubscription,
        /// <summary>
        /// The member name differs from the constant it takes, Common.DataSourceOpIdKeepAlive.
        /// </summary>
        KeepAliveSubscriptions = Common.DataSourceOpIdKeepAlive
    }

    public enum StatusProviderRpcOps : ushort
    {
        GetStatusRpcOp = Common.StatusProviderOpIdGetStatus,
        SetStreamingOptionsRpcOp = Common.StatusProviderOpIdSetStreamingOptions
    }

    public enum StatusReceiverRpcOps : ushort
    {
        StreamStatusNodesRpcOp = Common.StatusReceiverOpIdStreamStatusNodes,
        StreamLogMessagesRpcOp = Common.StatusReceiverOpIdStreamLogMessages
    }
}
