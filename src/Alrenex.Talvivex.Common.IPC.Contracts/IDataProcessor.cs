/*
 * Server-side processor operations: create and delete processors, read their inputs, then begin,
 * feed, keep alive and end processing. Each method's parameters match the fields of one
 * DataProcessorRequests message, and the methods that return a value return the payload type of
 * that message's response.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    public interface IDataProcessor
    {
        Task<int> Create(Guid ownerId, string ownerUrn, Guid processorId, string processorName);
        Task<int> Delete(Guid ownerId, Guid processorId);
        Task<int> DeleteAll(Guid ownerId);
        Task<DataTopicCollection> GetInputs(Guid processorId);
        Task<ProcessorOutputTopics> UpdateAndGetOutputs(Guid processorId, List<DataTopic> inputs);
        Task<ProcessorOutputTopics> BeginProcessing(Guid processorId, List<DataTopic> inputs);
        Task<DataValueCollection> Process(Guid processorId, List<DataValue> inputValues);
        /// <summary>
        /// Returns void, so the caller cannot await this call or see when it finishes.
        /// </summary>
        void KeepProcessingAlive(Guid processorId);
        Task EndProcessing(Guid processorId);
    }
}
