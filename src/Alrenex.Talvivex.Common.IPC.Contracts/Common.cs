/*
 * Defines the protocol compatibility number and the integer ids used to address remote calls. Each
 * call is named by a target id (the module) and an operation id within that target, and
 * CreateRoute packs such a pair into an RpcRoute. Operation ids are numbered within their target,
 * so the same number stands for different operations under different targets. A route is only
 * meaningful when its two ids come from the same target's group.
 */
namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    public class Common
    {
        // TALVIVEX Core Protocol Version compatibility identifier.
        public const int CoreProtocolCompatibility = 4;

        // Data Terminal Module - RPC operation id's
        public const int TargetIdDataTerminal = 1;
        /// <summary>
        /// These ids belong to target 1 only. For example, 8 is the keep-alive under target 1, and
        /// 8 is also the keep-alive under target 2 because the target id tells them apart.
        /// </summary>
        public const int DataTerminalOpIdGetTopic = 1;
        public const int DataTerminalOpIdGetTopics = 2;
        public const int DataTerminalOpIdGetTopicCount = 3;
        public const int DataTerminalOpIdGetTags = 4;
        public const int DataTerminalOpIdGetProject = 5;
        public const int DataTerminalOpIdPutProject = 6;
        public const int DataTerminalOpIdValidateTopics = 7;
        public const int DataTerminalOpIdKeepAlive = 8;
        public const int DataTerminalOpIdGetVersion = 9;
        public const int DataTerminalOpIdApplyTelemetrySettings = 10;

        // Data Source - RPC operation id's
        public const int TargetIdDataSource = 2;
        /// <summary>
        /// Data source operation ids start at 4, and no ids 1 to 3 are declared for this target.
        /// </summary>
        public const int DataSourceOpIdSubscribe = 4;
        public const int DataSourceOpIdUnsubscribeSubscription = 5;
        public const int DataSourceOpIdUnsubscribeSubscriber = 6;
        public const int DataSourceOpIdActivateSubscription = 7;
        public const int DataSourceOpIdKeepAlive = 8;

        // Data Sink - RPC operation id's
        public const int TargetIdDataSink = 3;
        /// <summary>
        /// Data sink ids 1, 2 and 3 are named begin, receive and end, and 4 is the keep-alive.
        /// </summary>
        public const int DataSinkOpIdBeginReceive = 1;
        public const int DataSinkOpIdReceiveData = 2;
        public const int DataSinkOpIdEndReceive = 3;
        public const int DataSinkOpIdKeepAlive = 4;

        // Data Processor - RPC operation id's
        public const int TargetIdDataProcessor = 4;
        public const int DataProcessorOpIdCreate = 1;
        public const int DataProcessorOpIdDelete = 2;
        public const int DataProcessorOpIdDeleteAll = 3;
        public const int DataProcessorOpIdUpdate = 4;
        public const int DataProcessorOpIdGetOutputs = 5;
        public const int DataProcessorOpIdGetOutputValues = 6;
        public const int DataProcessorOpIdBeginProcessing = 7;
        public const int DataProcessorOpIdProcess = 8;
        public const int DataProcessorOpIdKeepProcessingAlive = 9;
        public const int DataProcessorOpIdEndProcessing = 10;
        public const int DataProcessorOpIdGetInputs = 11;


        // Data Subscriber - RPC operation id's
        public const int TargetIdDataSubscriber = 5;
        public const int DataSubscriberOpIdOnDataChange = 1;
        public const int DataSubscriberOpIdOnMessage = 2;
        public const int DataSubscriberOpIdOnStatusChange = 3;
        public const int DataSubscriberOpIdOnKeepAlive = 4;
        public const int DataSubscriberOpIdOnStatusChangeEx = 5;


        // Status Provider - RPC operation  id's
        public const int TargetIdStatusProvider = 6;
        public const int StatusProviderOpIdGetStatus = 1;
        public const int StatusProviderOpIdSetStreamingOptions = 2;

        // Status Receiver - RPC operation id's
        public const int TargetIdStatusReceiver = 7;
        public const int StatusReceiverOpIdStreamStatusNodes = 1;
        public const int StatusReceiverOpIdStreamLogMessages = 2;
        public const int StatusReceiverOpIdStreamStatusNode = 3;
        public const int StatusReceiverOpIdStreamLogMessage = 4;

        // Project - RPC operation id's
        public const int TargetIdProject = 9;
        public const int ProjectOpIdDownloadProject = 1;
        public const int ProjectOpIdUploadProject = 2;
        public const int ProjectOpIdDownloadProjectFormat = 3;
        public const int ProjectOpIdUploadProjectFormat = 4;

        // Data Sink Client  - RCP operation id's
        public const int TargetIdDataSinkClient = 10;
        public const int OpIdDataSinkClientWriteAckNack = 1;
        public const int OpIdDataSinkClientWriteAckNackWithValues = 2;

        /// <summary>
        /// Takes ushort values, while the constants above are int, so callers cast them. For
        /// example, CreateRoute((ushort)TargetIdDataSink, (ushort)DataSinkOpIdReceiveData) gives a
        /// route with TargetId 3, OperationId 2 and MessageRef 0.
        /// </summary>
        public static RpcRoute CreateRoute(ushort targetId, ushort operationId)
        {
            // MessageRef is always 0 here, so a caller that needs another value sets it on the
            // returned route.
            return new RpcRoute()
            {
                TargetId = targetId,
                OperationId = operationId,
                MessageRef = 0
            };
        }
    }
}
