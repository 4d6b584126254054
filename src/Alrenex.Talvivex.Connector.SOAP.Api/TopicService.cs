/*
 * Stores SOAP topics as method records. Each public async method opens its own unit of work, works
 * through the method repository and saves when it changes data. Results are converted to API
 * Method contracts through MethodConverter. Adding and cloning load every stored name first to
 * build a name that is not yet taken. Topics cannot be subscribed to: activation only logs an
 * error, deactivation does nothing, and KeepAlive just records the latest active state.
 */
using Alrenex.Talvivex.Common.Interfaces;
using Alrenex.Talvivex.Common.IPC;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Connector.SOAP.Api.Common;
using Alrenex.Talvivex.Connector.SOAP.Api.Interfaces;
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts;
using Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Connector.SOAP.Api
{
    public class TopicService : ITopicService
    {
        private object _lock;
        private IUnitOfWorkFactory _unitOfWorkFactory;
        private ILogger _logger;
        /// <summary>
        /// Only written by KeepAlive; nothing in this class reads it.
        /// </summary>
        private ModuleActiveStateType _activeState;
        private string _moduleName;

        public TopicService(IUnitOfWorkFactory unitOfWorkFactory, string moduleName, ILogger logger)
        {
            _lock = new object();
            _unitOfWorkFactory = unitOfWorkFactory;
            _logger = logger;
            _moduleName = moduleName;
        }

        /// <summary>
        /// Whatever the repository returns for the id is passed straight to MethodConverter.
        /// </summary>
        public async Task<Method> GetTopicByIdAsync(int id)
        {
            using var unitOfWork = _unitOfWorkFactory.Create();
            var dbTopic = await unitOfWork.MethodRepository.GetByIdAsync(id).ConfigureAwait(false);
            return MethodConverter.DtoToContract(dbTopic);
        }

        public async Task<int> GetTopicCount()
        {
            using var unitOfWork = _unitOfWorkFactory.Create();
            return await unitOfWork.MethodRepository.GetCountAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Returns null, not an empty list, when the repository gives null; otherwise it returns
        /// one contract per stored record, in repository order.
        /// </summary>
        public async Task<List<Method>?> GetTopicsAsync()
        {
            using var unitOfWork = _unitOfWorkFactory.Create();
            List<Persistence.Interfaces.DTO.Method> dbTopics = await unitOfWork.MethodRepository.GetAllAsync().ConfigureAwait(false);
            if (dbTopics != null)
            {
                List<Method> apiTopics = new List<Method>();
                foreach (Persistence.Interfaces.DTO.Method dbTopic in dbTopics)
                {
                    var apiTopic = MethodConverter.DtoToContract(dbTopic);
                    apiTopics.Add(apiTopic);
                }
                return apiTopics;
            }

            return null;
        }

        public async Task<Method?> AddTopicAsync(Method topic)
        {
            // Null input returns null before any unit of work is opened.
            if (topic == null)
            {
                return null;
            }

            using var unitOfWork = _unitOfWorkFactory.Create();

            // The stored record is a new DTO; its web service comes from the topic, and the name
            // and method name below are the only other values set on it.
            Persistence.Interfaces.DTO.Method dto = new Persistence.Interfaces.DTO.Method();
            dto.WebServiceId = topic.WebServiceId;

            // Finds the lowest free name of the form "TopicN", starting at 1. With Topic1 and
            // Topic3 stored, the counter stops at 2 and the name is Topic2. The loop ends because
            // the set of names is finite.
            if (string.IsNullOrEmpty(dto.Name))
            {
                var existingNames = new HashSet<string>();
                var dbTopics = await unitOfWork.MethodRepository.GetAllAsync().ConfigureAwait(false);
                foreach (Persistence.Interfaces.DTO.Method dbTopic in dbTopics)
                {
                    existingNames.Add(dbTopic.Name);
                }

                int nameCounter = 1;
                while (true)
                {
                    string generatedName = "Topic" + nameCounter.ToString();
                    if (!existingNames.Contains(generatedName))
                    {
                        dto.Name = generatedName;
                        break;
                    }
                    nameCounter++;
                }
            }

            // MethodName starts out equal to the display name; UpdateTopicAsync can later make the
            // two differ.
            dto.MethodName = dto.Name;

            // The new record is saved before conversion, so the returned contract reflects the DTO
            // after CreateAsync and SaveChangesAsync have run.
            await unitOfWork.MethodRepository.CreateAsync(dto).ConfigureAwait(false);
            await unitOfWork.SaveChangesAsync().ConfigureAwait(false);
            return MethodConverter.DtoToContract(dto);
        }

        public async Task<Method?> UpdateTopicAsync(Method topic)
        {
            // The name check comes before the unit of work, so an empty name never reaches the
            // store.
            if (string.IsNullOrEmpty(topic.Name))
            {
                throw new TalvivexException("The topic name cannot be empty");
            }

            using var unitOfWork = _unitOfWorkFactory.Create();

            Persistence.Interfaces.DTO.Method? dto = unitOfWork.MethodRepository.GetById(topic.Id); //Since we get the ID from the topic
            if (dto == null)
            {
                throw new TalvivexException("Topic not found");
            }

            // Only the name is copied from the incoming topic. On a rename the old name is kept as
            // MethodName if none was set yet. For example, a record with Name A and MethodName
            // null renamed to B ends with Name B and MethodName A. A MethodName that is already
            // set stays as it is.
            if(dto.Name != topic.Name)
            {
                if(dto.MethodName == null)
                {
                    dto.MethodName = dto.Name;
                }
                dto.Name = topic.Name;
            }

            // Update and save run even when the name is unchanged.
            unitOfWork.MethodRepository.Update(dto);
            await unitOfWork.SaveChangesAsync().ConfigureAwait(false);

            return MethodConverter.DtoToContract(dto);
        }

        /// <summary>
        /// Returns true whenever DeleteAsync and SaveChangesAsync return without throwing.
        /// </summary>
        public async Task<bool> RemoveTopicAsync(int id)
        {
            using var unitOfWork = _unitOfWorkFactory.Create();
            await unitOfWork.MethodRepository.DeleteAsync(id).ConfigureAwait(false);
            await unitOfWork.SaveChangesAsync().ConfigureAwait(false);
            return true;
        }

        public void ActivateTopic(List<DataTerminalCredentials> credentials, SubscriptionTopic subscriptionTopic, IDataPublisher callback)
        {
            // The credentials, topic and callback are ignored, so no data is ever published
            // through the callback.
            _logger.LogError("All topics are write-only and cannot be subscribed to.");
        }

        public void DeactivateTopic(int topicId)
        {
            // No active topics in this connector so no need to do anything
        }

        public void KeepAlive(ModuleActiveStateType activeState)
        {
            _activeState = activeState;
        }

        /// <summary>
        /// Clones a topic under a new name in a single unit of work, using the detached record
        /// loaded by id.
        /// </summary>
        public async Task<Method?> CloneTopicAsync(int topicId)
        {
            using var unitOfWork = _unitOfWorkFactory.Create();
            Persistence.Interfaces.DTO.Method topic = await unitOfWork.MethodRepository.GetByIdDetachedAsync(topicId).ConfigureAwait(false);
            
            // Get all existing topics to find a unique Copy name
            var existingTopics = await unitOfWork.MethodRepository.GetAllAsync().ConfigureAwait(false);
            var existingNames = new HashSet<string>();
            foreach (var t in existingTopics)
                existingNames.Add(t.Name);

            string originalName = topic.Name;
            // This strips an existing " Copy" suffix so copies of copies don't pile up suffixes.
            // For example, "Pump Copy (1)" gives base "Pump". A name that starts with " Copy"
            // (index 0) is kept whole, and only a trailing " Copy" or " Copy (n)" is stripped.
            int copyIndex = topic.Name.LastIndexOf(" Copy");
            if (copyIndex > 0 && System.Text.RegularExpressions.Regex.IsMatch(topic.Name.Substring(copyIndex), @"^ Copy( \(\d+\))?$"))
                originalName = topic.Name.Substring(0, copyIndex);

            // Takes the first free name. For base "Pump", with "Pump Copy" and "Pump Copy (1)"
            // already stored, the loop yields "Pump Copy (2)". Numbering starts at (1) only once
            // the plain " Copy" name is taken.
            string newName = originalName + " Copy";
            int counter = 1;
            while (existingNames.Contains(newName))
            {
                newName = $"{originalName} Copy ({counter})";
                counter++;
            }

            // Zero ids make the store assign new keys instead of updating the source topic and params.
            topic.Id = 0; // Set ID to 0 so that a new topic is created
            topic.Params?.ForEach(p => { p.Id = 0; p.MethodId = 0; });
            topic.Name = newName;

            // The detached record, with its new name and zeroed ids, is inserted as a new topic
            // together with its params.
            await unitOfWork.MethodRepository.CreateAsync(topic).ConfigureAwait(false);
            await unitOfWork.SaveChangesAsync().ConfigureAwait(false);

            return MethodConverter.DtoToContract(topic);
        }
    }
}
