/*
 * Provides add, read, update, delete, cloning and JSON import/export for CSV topics, converting
 * between the contract Topic and the stored DTO. Each data method opens its own unit of work from
 * the factory, reads and writes through its topic repository, and commits with SaveChangesAsync
 * before the unit is disposed. A topic's Version gets a new Guid when the topic is cloned or
 * renamed, and is otherwise carried over. ActivateTopic only logs an error, so no topic is ever
 * subscribed to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alrenex.Talvivex.Common.Interfaces;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Common.Telemetry;
using Alrenex.Talvivex.Connector.CSV.Api.Common;
using Alrenex.Talvivex.Connector.CSV.Api.Interfaces;
using Alrenex.Talvivex.Connector.CSV.IPC.Contracts;
using Alrenex.Talvivex.Connector.CSV.Persistence.Interfaces;

namespace Alrenex.Talvivex.Connector.CSV.Api
{
    public class TopicService : ITopicService
    {
        private Object _lock;

        private Persistence.Interfaces.IUnitOfWorkFactory _unitOfWorkFactory;
       
        private ILogger? _logger;

        private ModuleActiveStateType _activeState;

        private string _moduleName;

        public TopicService(Persistence.Interfaces.IUnitOfWorkFactory unitOfWorkFactory, string moduleName, ILogger logger)
        {
            _lock = new Object();

            _unitOfWorkFactory = unitOfWorkFactory;

            _logger = logger;

            _moduleName = moduleName;
        }

        public async Task<Topic> GetTopicByIdAsync(int id)
        {
            using (var unitOfWork = _unitOfWorkFactory.Create())
            {
                var dto = await unitOfWork.TopicRepository.GetByIdAsync(id);

                return TopicConverter.DtoToContract(dto);
            }
        }

        public async Task<int> GetTopicCount()
        {
            using (var unitOfWork = _unitOfWorkFactory.Create())
            {
                return await unitOfWork.TopicRepository.GetCountAsync();
            }
        }

        /// <summary>
        /// Returns null only when the repository returns null; an empty store gives an empty list.
        /// </summary>
        public async Task<List<Topic>?> GetTopicsAsync()
        {
            using (var unitOfWork = _unitOfWorkFactory.Create())
            {
                var dtos = await unitOfWork.TopicRepository.GetAllAsync();
                if (dtos is not null)
                {
                    var topics = new List<Topic>();
                    foreach (var dto in dtos)
                    {
                        var topic = TopicConverter.DtoToContract(dto);
                        topics.Add(topic);
                    }

                    return topics;
                }

                return null;
            }
        }

        public async Task<Topic?> AddTopicAsync(Topic topic)
        {
            if (topic is null)
                return null;

            using (var unitOfWork = _unitOfWorkFactory.Create())
            {
                var dto = new Persistence.Interfaces.DTO.Topic();
                TopicConverter.ContractToDTO(topic, dto);

                // A blank name is replaced with the first free TopicN: with Topic1 and Topic3
                // stored, it picks Topic2. A non-empty name is stored as given, even if another
                // topic already uses it.
                if (String.IsNullOrEmpty(dto.Name))
                {
                    // Ensure that the topic name is not empty and is unique
                    var allDtos = await unitOfWork.TopicRepository.GetAllAsync();
                    var allTopicNames = new HashSet<string>();
                    foreach (var storedDto in allDtos)
                    {
                        allTopicNames.Add(storedDto.Name);
                    }

                    var i = 1;
                    while (true)
                    {
                        var name = "Topic" + i.ToString();
                        if (!allTopicNames.Contains(name))
                        {
                            dto.Name = name;
                            break;
                        }

                        i++;
                    }
                }

                await unitOfWork.TopicRepository.CreateAsync(dto);
                await unitOfWork.SaveChangesAsync();

                return TopicConverter.DtoToContract(dto);
            }
        }

        public async Task<Topic> UpdateTopicAsync(Topic topic)
        {
            // The name is checked before any unit of work is opened, so an empty name never
            // reaches the store.
            if (String.IsNullOrEmpty(topic.Name))
            {
                throw new TalvivexException("The topic name cannot be empty");
            }

            using (var unitOfWork = _unitOfWorkFactory.Create())
            {
                var dto = unitOfWork.TopicRepository.GetById(topic.Id);
                if (dto is null)
                {
                    throw new TalvivexException("Topic not found");
                }

                // Version changes only on a rename, and the caller's own Version is always
                // overwritten. Renaming gets a fresh Guid; any other edit keeps the stored one.
                if (dto.Name != topic.Name)
                {
                    topic.Version = Guid.NewGuid();
                }
                else
                {
                    topic.Version = dto.Version;
                }

                // The contract values overwrite the fetched DTO in place, and Update then hands
                // that same object back to the repository.
                TopicConverter.ContractToDTO(topic, dto);

                unitOfWork.TopicRepository.Update(dto);
                await unitOfWork.SaveChangesAsync();

                return TopicConverter.DtoToContract(dto);
            }
        }

        /// <summary>
        /// Returns true whenever deleting and saving finish without throwing; it does not report
        /// whether a topic with this id existed.
        /// </summary>
        public async Task<bool> RemoveTopicAsync(int id)
        {
            using (var unitOfWork = _unitOfWorkFactory.Create())
            {
                await unitOfWork.TopicRepository.DeleteAsync(id);
                await unitOfWork.SaveChangesAsync();
                return true;
            }
        }

        public void ActivateTopic(List<DataTerminalCredentials> credentials, SubscriptionTopic subscriptionTopic, IDataPublisher callback)
        {
            _logger.LogError("All topics are write-only and cannot be subscribed to.");
        }

        public void DeactivateTopic(int topicId)
        {
        }

        public void KeepAlive(ModuleActiveStateType activeState)
        {
            _activeState = activeState;
        }

        public async Task<Topic?> CloneTopicAsync(int topicId)
        {
            using (var unitOfWork = _unitOfWorkFactory.Create())
            {
                // Id is reset to 0 below, so CreateAsync receives this object as a new topic
                // rather than as the source.
                var topic = await unitOfWork.TopicRepository.GetByIdDetachedAsync(topicId);
                if (topic is null)
                {
                    _logger.LogError("Requested topic with ID {0} not found.", topicId);
                    return null;
                }

                var allTopics = await unitOfWork.TopicRepository.GetAllAsync();
                var allTopicNames = new HashSet<string>();
                foreach (var t in allTopics)
                {
                    allTopicNames.Add(t.Name);
                }

                var topicName = topic.Name;
                // Strips a trailing " Copy" suffix so copies of copies do not stack: cloning "A
                // Copy" gives "A Copy (1)" when "A Copy" exists, never "A Copy Copy". The check is
                // greater than zero so a name that starts with " Copy" is kept whole, and only a
                // trailing " Copy" or " Copy (n)" is stripped.
                var copyStrPos = topic.Name.LastIndexOf(" Copy");
                if (copyStrPos > 0 && System.Text.RegularExpressions.Regex.IsMatch(topic.Name.Substring(copyStrPos), @"^ Copy( \(\d+\))?$"))
                {
                    topicName = topic.Name.Substring(0, copyStrPos);
                }

                // Cloning "A Copy (2)" strips back to "A". If "A Copy" and "A Copy (1)" exist, the
                // loop tries "A Copy (1)" and then settles on "A Copy (2)".
                var newName = topicName + " Copy";
                var copy = 1;
                while (allTopicNames.Contains(newName))
                {
                    newName = $"{topicName}{" Copy"} ({copy})";
                    copy++;
                }

                topic.Id = 0;
                topic.Name = newName;
                topic.Version = Guid.NewGuid();

                await unitOfWork.TopicRepository.CreateAsync(topic);
                await unitOfWork.SaveChangesAsync();

                return TopicConverter.DtoToContract(topic);
            }
        }

        public async Task<List<Topic>?> ImportTopicsFromJsonAsync(string json, List<int> itemIdFilter)
        {
            using (var unitOfWork = _unitOfWorkFactory.Create())
            {
                var importedTopics = new List<Persistence.Interfaces.DTO.Topic>();
                // All stored topics are loaded once. They are used both to check the filter ids
                // and as the set that Converter updates or names against.
                var allDtos = await unitOfWork.TopicRepository.GetAllAsync().ConfigureAwait(false);
                var allIds = allDtos.Select(x => x.Id).ToHashSet();
                // A null filter becomes an empty set, which makes Converter import every JSON
                // topic as a new one.
                var allFilterIds = (itemIdFilter is not null) ? new HashSet<int>(itemIdFilter) : new HashSet<int>();
                foreach (var filterId in allFilterIds)
                {
                    // Unknown ids only produce a warning; the import goes on with the ids that
                    // exist.
                    if (!allIds.Contains(filterId))
                        _logger.LogWarning("Import for topic {0} failed because the requested topic ID does not exist.", filterId);
                }

                List<Persistence.Interfaces.DTO.Topic> dtoTopics;

                try
                {
                    // Any failure while parsing JSON or enum text is logged and turns into a null
                    // result before SaveChangesAsync runs.
                    dtoTopics = ImportExport.Converter.JsonToDtoTopics(json, allDtos, allFilterIds, _logger);
                }
                catch (Exception e)
                {
                    _logger.LogError("Topic import failed. " + e.Message);
                    return null;
                }

                foreach (var dtoTopic in dtoTopics)
                {
                    // Topics with Id 0 come from the unfiltered path and are created; filtered
                    // topics keep their stored Id and are not passed to CreateAsync.
                    if (dtoTopic.Id == 0)
                    {
                        await unitOfWork.TopicRepository.CreateAsync(dtoTopic);
                    }

                    importedTopics.Add(dtoTopic);
                }

                // Saving happens only when something was imported; otherwise the method logs a
                // warning and still converts the empty list.
                if (importedTopics.Count > 0)
                {
                    await unitOfWork.SaveChangesAsync();
                    _logger.LogInfo("{0} topic(s) imported.", importedTopics.Count);
                }
                else
                {
                    _logger.LogWarning("No topics imported because no topics matching the filter criteria were found.");
                }

                return TopicConverter.DtoToContract(importedTopics);
            }
        }

        public async Task<string?> ExportTopicsToJsonAsync(int[] topicIds)
        {
            using (var unitOfWork = _unitOfWorkFactory.Create())
            {
                // No ids means export everything. Given ids start from an empty list and are
                // fetched in order, so a repeated id is exported twice.
                var topics = topicIds is null || topicIds.Length == 0
                    ? await unitOfWork.TopicRepository.GetAllAsync().ConfigureAwait(false)
                    : new List<Persistence.Interfaces.DTO.Topic>();
                foreach (var topicId in topicIds ?? [])
                {
                    var topic = await unitOfWork.TopicRepository.GetByIdAsync(topicId).ConfigureAwait(false);
                    // A single unknown id aborts the whole export with null, even if the other ids
                    // exist.
                    if (topic is null)
                    {
                        _logger.LogError("Requested export for an invalid topic.");
                        return null;
                    }

                    topics.Add(topic);
                }

                try
                {
                    return ImportExport.Converter.DtoTopicsToJson(topics);
                }
                catch (Exception e)
                {
                    _logger.LogError("JSON export for topic failed. {0}", e.Message);
                }
            }

            // Reached only after a serialization failure has been logged.
            return null;
        }
    }
}
