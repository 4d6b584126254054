/*
 * Client-side mirror of IDataProcessor that adds Start, Stop and GetChannel for its connection. It
 * names the update call Update instead of UpdateAndGetOutputs and makes KeepProcessingAlive return
 * a Task, so it can be awaited.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    public interface IDataProcessorRpc
    {
        void Start();
        void Stop();
        IChannel GetChannel();
        Task<int> Create(Guid ownerId, string ownerUrn, Guid processorId, string processorName);
        Task<int> Delete(Guid ownerId, Guid processorId);
        Task<int> DeleteAll(Guid ownerId);
        Task<DataTopicCollection> GetInputs(Guid processorId);
        /// <summary>
        /// Same signature as BeginProcessing; UpdateRequest and BeginProcessingRequest have the
        /// same fields and differ only in the operation of their route.
        /// </summary>
        Task<ProcessorOutputTopics> Update(Guid processorId, List<DataTopic> inputs);
        /// <summary>
        /// Takes the list of input topics, passed as in BeginProcessingRequest.
        /// </summary>
        Task<ProcessorOutputTopics> BeginProcessing(Guid processorId, List<DataTopic> inputs);
        Task<DataValueCollection> Process(Guid processorId, List<DataValue> inputValues);
        Task KeepProcessingAlive(Guid processorId);
        Task EndProcessing(Guid processorId);
    }
}
