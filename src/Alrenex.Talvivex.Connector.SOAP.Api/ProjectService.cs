using System;
using System.Reflection;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Alrenex.Talvivex.Connector.SOAP.Api.Interfaces;
using Alrenex.Talvivex.Connector.SOAP.Api.ImportExport;
using Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces;
using Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO;
using Alrenex.Talvivex.Common.IPC;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Common.IPC.Contracts.ProjectRequests;
using Alrenex.Talvivex.Connector.SOAP.Api.Common;
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts;
using WebService = Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO.WebService;
using Method = Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO.Method;
using MethodParam = Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO.MethodParam;
using WebServiceConverter = Alrenex.Talvivex.Connector.SOAP.Api.ImportExport.WebServiceConverter;
using MethodConverter = Alrenex.Talvivex.Connector.SOAP.Api.ImportExport.MethodConverter;

namespace Alrenex.Talvivex.Connector.SOAP.Api
{
    public class ProjectService : IProjectService 
    {
        private const string ProjectFormatVersion = "2";

        private IUnitOfWorkFactory _unitOfWorkFactory = null;
        private ICommonServiceIDs _serviceIds;
        private IDataSinkService _dataSinkService = null;

        public ProjectService(IUnitOfWorkFactory unitOfWorkFactory, ICommonServiceIDs serviceIds, IDataSinkService dataSinkService)
        {
            _unitOfWorkFactory = unitOfWorkFactory;
            _serviceIds = serviceIds;
            _dataSinkService = dataSinkService;
        }

        //theses functions handle Downlaod and Upload of the binary Project file.
        public Task<byte[]> DownloadProject()
        {
            ModuleProject project = CreateModuleProject();
            using (IUnitOfWork unitOfWork = _unitOfWorkFactory.Create())
            {
                byte[] backup = unitOfWork.CreateBackup();
                project.Content = ContentPackager.Zip(backup);
            }
            return Task.FromResult<byte[]>(Serializer.Serialize(project));
        }

        //Gets the Appversion
        private string GetThisFileVersion()
        {
            // The running assembly's file version is used as the reference for rejecting newer
            // projects.
            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        }

        private void ThrowIfSessionsAreActive()
        {
            // Imports change the configuration in use by live sessions, so every upload path
            // checks this before touching the database.
            if (_dataSinkService.HasActiveSessions() == true)
            {
                throw new Exception($"{CommonSOAP64.ModuleName} has active sessions. Stop tasks and live value clients and try again.");
            }
        }

        private void ThrowIfProjectVersionIsNewer(Version thisVersion, Version projectVersion)
        {
            // Only major, minor and build are compared. The revision part of either version never
            // causes a rejection.
            Version projectVersionMajorMinorBuild = new Version(projectVersion.Major, projectVersion.Minor, projectVersion.Build);
            Version thisVersionMajorMinorBuild = new Version(thisVersion.Major, thisVersion.Minor, thisVersion.Build);
            if (projectVersionMajorMinorBuild > thisVersionMajorMinorBuild)
            {
                throw new Exception($"The connector project version is newer than the current version. Use {_serviceIds.ConnectorServiceName} Version {projectVersionMajorMinorBuild} or later to import this project.");
            }
        }

        //Gets the project file as a byte array and uploads it to the database
        public Task<ApiResult> UploadProject(byte[] content)
        {
            // this might throw an exception that the caller should handle
            ThrowIfSessionsAreActive();
            ApiResult result = new ApiResult();
            {
                // A null upload restores the empty/default database, wiping the current
                // configuration.
                if (content == null)
                {
                    using (IUnitOfWork unitOfWork = _unitOfWorkFactory.Create())
                    {
                        // RestoreBackup(null) is the "clear everything" operation that
                        // ReplaceProject also relies on.
                        unitOfWork.RestoreBackup(null);
                    }
                }
                else
                {
                    var project = Serializer.Deserialize<ModuleProject>(content);
                    Version thisVersion = Version.Parse(GetThisFileVersion());
                    Version projectVersion = Version.Parse(project.Version);
                    // This runs before unzipping or restoring, so a rejected project leaves the
                    // database untouched.
                    ThrowIfProjectVersionIsNewer(thisVersion, projectVersion);

                    byte[] backup = ContentPackager.Unzip(project.Content);
                    using (IUnitOfWork unitOfWork = _unitOfWorkFactory.Create())
                    {
                        unitOfWork.RestoreBackup(backup);
                    }
                }
            }
            return Task.FromResult<ApiResult>(result);
        }

        //theses function handle Downlaod and Upload of the newer JSON project file
        public async Task<byte[]> DownloadProjectFormat(string formatVersion, List<int> taskIdFilter, List<int> topicIdFilter, ProjectFormatTypes.EncryptionOptionType encryptionOption, ProjectFormatTypes.CredentialsOptionType credentialsOption, ProjectFormatTypes.NetworkHostOptionType networkHostOption, string encryptionPassword)
        {
            // A null format means the binary backup format. Any other format except
            // ProjectFormatVersion yields a null result rather than an exception.
            if (formatVersion == null)
            {
                // if no format version is specified the default original project file format is the response.
                return await DownloadProject().ConfigureAwait(false);
            }
            else if (formatVersion != ProjectFormatVersion)
            {
                // only older original project file format and the newer JSON format are supported
                return null;
            }

            // NoEncryption gives the plain JSON and PasswordEncryption the JSON encrypted with
            // encryptionPassword. MachineEncryption returns null.
            if (encryptionOption == ProjectFormatTypes.EncryptionOptionType.MachineEncryption)
            {
                return null;
            }

            ModuleProject project = CreateModuleProject();
            // The JSON export uses the short module name, overriding the connector service name
            // set by CreateModuleProject.
            project.Name = _serviceIds.ShortModuleName;
            using (IUnitOfWork unitOfWork = _unitOfWorkFactory.Create())
            {
                Dictionary<int, List<Method>> webServices = new Dictionary<int, List<Method>>(); // web service with topics
                IEnumerable<Method> topics;
                // A null or empty filter exports everything. An ID that is not found passes
                // whatever GetByIdAsync returns into the grouping below.
                if (topicIdFilter != null && topicIdFilter.Count > 0)
                {
                    // for each topic ID, retrieve the complete topic
                    List<Method> topicList = new List<Method>();
                    foreach (int topicId in topicIdFilter)
                    {
                        Method topic = await unitOfWork.MethodRepository.GetByIdAsync(topicId).ConfigureAwait(false);
                        topicList.Add(topic);
                    }
                    topics = topicList;
                }
                else
                {
                    // export all topics in all web services
                    topics = await unitOfWork.MethodRepository.GetAllAsyncWithParams().ConfigureAwait(false);
                }

                // put all the topics in a dictionary, grouped by web service as the ImportExport format does not have topics as a separate category
                foreach (Method topic in topics)
                {
                    if (!webServices.TryGetValue(topic.WebServiceId, out List<Method> webServiceTopics))
                    {
                        webServiceTopics = new List<Method>();
                        webServices.Add(topic.WebServiceId, webServiceTopics);
                    }
                    webServiceTopics.Add(topic);
                }

                // add all web services and topics to the project format
                Project exportProject = new Project();
                exportProject.Format = ProjectFormatVersion;
                exportProject.Version = project.Version;
                exportProject.WebServices = new ImportExport.WebService[webServices.Count];
                int webServiceCount = 0;
                foreach (KeyValuePair<int, List<Method>> webServiceEntry in webServices)
                {
                    int webServiceId = webServiceEntry.Key;
                    List<Method> projectWebServiceTopics = webServiceEntry.Value;
                    var dtoWebService = await unitOfWork.WebServiceRepository.GetByIdAsync(webServiceId).ConfigureAwait(false);
                    var dtoWsdlParts = await unitOfWork.WsdlPartRepository.GetAllAsync(webServiceId).ConfigureAwait(false);

                    ImportExport.WebService exportWebService = WebServiceConverter.DtoToImportExport(dtoWebService, true, credentialsOption, networkHostOption);
                    exportWebService.WsdlParts = WsdlPartConverter.DtoToImportExport(dtoWsdlParts);
                    exportProject.WebServices[webServiceCount] = exportWebService;
                    // Topics from the filtered grouping are used only when the converter did not
                    // already fill them in.
                    if (exportWebService.Topics == null)
                    {
                        exportWebService.Topics = MethodConverter.DtoToImportExport(projectWebServiceTopics, true);
                    }
                    webServiceCount++;
                }

                // Null values are left out, so optional fields are absent from the JSON rather
                // than written as null.
                string serializedProject = JsonConvert.SerializeObject(exportProject, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                project.Content = System.Text.Encoding.UTF8.GetBytes(serializedProject);
                if (encryptionOption == ProjectFormatTypes.EncryptionOptionType.PasswordEncryption)
                {
                    project.Content = ContentPackager.Encrypt(project.Content, encryptionPassword);
                }
                return Serializer.Serialize(project);
            }
        }

        public async Task<UploadProjectFormatResponse> UploadProjectFormat(byte[] content, bool replaceExisting, string decryptionPassword)
        {
            // A null content skips the session check here, but UploadProject performs it.
            if (content == null)
            {
                // restore default project - for now treat it as replacing the current project
                ApiResult apiResult = await UploadProject(null).ConfigureAwait(false);
                return new UploadProjectFormatResponse() { Result = apiResult };
            }

            // this might throw an exception that the caller should handle
            ThrowIfSessionsAreActive();
            // The content is the ModuleProject that DownloadProjectFormat returns, as for the binary
            // format. Its own content is UTF-8 JSON of Project, encrypted when a password is given.
            content = Serializer.Deserialize<ModuleProject>(content).Content;
            if (!string.IsNullOrEmpty(decryptionPassword))
            {
                content = ContentPackager.Decrypt(content, decryptionPassword);
            }
            var projectContent = Encoding.UTF8.GetString(content);
            Project project = JsonConvert.DeserializeObject<Project>(projectContent);
            Version thisVersion = Version.Parse(GetThisFileVersion());
            Version projectVersion = Version.Parse(project.Version);
            ThrowIfProjectVersionIsNewer(thisVersion, projectVersion);

            UploadProjectFormatResponse uploadResponse;
            // Replace wipes the database first. Add keeps existing items and merges or renames on
            // name collisions.
            if (replaceExisting)
            {
                uploadResponse = await ReplaceProject(project).ConfigureAwait(false);
            }
            else
            {
                uploadResponse = await AddToProject(project).ConfigureAwait(false);
            }

            return uploadResponse;
        }

        private async Task<UploadProjectFormatResponse> ReplaceProject(Project project)
        {
            UploadProjectFormatResponse response = new UploadProjectFormatResponse();
            // The result code stays -1 unless every step completes, since an exception skips the
            // assignment to 0.
            response.Result = new ApiResult { ResultCode = -1 };
            response.TopicIdMap = new Dictionary<int, int>();
            response.TopicNameMap = new Dictionary<int, string>();
            response.TagIdMap = new Dictionary<int, int>();

            // Clearing uses its own unit of work, so the wipe is committed before the import
            // starts in a fresh one.
            using (IUnitOfWork unitOfWork = _unitOfWorkFactory.Create())
            {
                // clear all existing data
                unitOfWork.RestoreBackup(null);
            }

            using (IUnitOfWork unitOfWork = _unitOfWorkFactory.Create())
            {
                // add all projects, topics and tags from the new file
                await AddToProject(unitOfWork, project, response.TopicIdMap, response.TopicNameMap, response.TagIdMap).ConfigureAwait(false);
            }

            // This is only reached when the import did not throw.
            response.Result.ResultCode = 0;
            return response; // everything went well
        }

        private async Task<UploadProjectFormatResponse> AddToProject(Project project)
        {
            UploadProjectFormatResponse response = new UploadProjectFormatResponse();
            response.Result = new ApiResult { ResultCode = -1 };
            response.TopicIdMap = new Dictionary<int, int>();
            response.TopicNameMap = new Dictionary<int, string>();
            response.TagIdMap = new Dictionary<int, int>();
            using (IUnitOfWork unitOfWork = _unitOfWorkFactory.Create())
            {
                // add all projects, topics and tags from the new file
                await AddToProject(unitOfWork, project, response.TopicIdMap, response.TopicNameMap, response.TagIdMap).ConfigureAwait(false);
                response.Result.ResultCode = 0;
            }

            return response;
        }

        private async Task AddToProject(IUnitOfWork unitOfWork, Project project, Dictionary<int, int> topicIdMap, Dictionary<int, string> topicNameMap, Dictionary<int, int> tagIdMap)
        {
            if (project.WebServices != null)
            {
                foreach (ImportExport.WebService webService in project.WebServices)
                {
                    WebService dtoWebService = WebServiceConverter.ImportExportToDto(webService);

                    // create a new web service. The web service name can't be an empty string and must be unique. 
                    bool useExisting = false;
                    string baseName = dtoWebService.Name + " Import";
                    int nameCounter = 0; // Once this counter is > 0 it will be added to the base name using this format: webServiceName (2)
                    // The loop looks up the current name on every pass. The first collision
                    // renames to "Name Import", and later ones to "Name Import (1)", "Name Import
                    // (2)" and so on. It ends when a free name is found or an equivalent existing
                    // item is reused.
                    while (true)
                    {
                        // check if a web service with the same name already exists in this unit of work
                        var webServices = await unitOfWork.WebServiceRepository.GetByNameAsync(dtoWebService.Name).ConfigureAwait(false); 
                        if (webServices == null || webServices.Count() == 0)
                        { 
                            // no matching web service exists, we can create a new web service with this name
                            break;
                        }

                        // find any equivalent web service with a topic with the same tags as the one being imported
                        WebService equalWebService = this.FindEqualWebService(webServices, dtoWebService);
                        if (equalWebService != null)
                        {
                            // The existing entity replaces the converted one, so its topics are
                            // attached to the web service already in the database.
                            dtoWebService = equalWebService;
                            useExisting = true;
                            break;
                        }

                        // unable to find an equivalent web service, must find a unique name to create a new one with
                        if (nameCounter == 0)
                        {
                            dtoWebService.Name = baseName;
                        }
                        else
                        {
                            dtoWebService.Name = String.Format("{0} ({1})", baseName, nameCounter);
                        }
                        
                        ++nameCounter;
                    }

                    if (!useExisting)
                    {
                        // Topics are cleared before the create so they are not inserted together
                        // with the web service. Each topic is then added individually by
                        // AddTopicsToProject, which handles reuse and renaming.
                        dtoWebService.Methods = null; // For now we assume that any topics on the web service to import are actually new ones. When we add support for adding topics to an existing web service this will have to change.
                        await unitOfWork.WebServiceRepository.CreateAsync(dtoWebService).ConfigureAwait(false);
                    }

                    if (webService.Topics != null)
                    {
                        await this.AddTopicsToProject(unitOfWork, dtoWebService, webService.Topics, topicIdMap, topicNameMap, tagIdMap).ConfigureAwait(false);
                    }
                }

                // A single save covers all web services created in this unit of work. Topics are
                // saved earlier, in AddTopicsToProject.
                await unitOfWork.SaveChangesAsync().ConfigureAwait(false);
            }
        }

        private async Task AddTopicsToProject(IUnitOfWork unitOfWork, WebService dtoWebService, Topic[] topics, Dictionary<int, int> topicIdMap, Dictionary<int, string> topicNameMap, Dictionary<int, int> tagIdMap)
        {
            if (topics != null)
            {
                Dictionary<int, Method> topicsById = new Dictionary<int, Method>();
                Dictionary<int, MethodParam> tagImportIdMap = new Dictionary<int, MethodParam>(); // dictionary indexed by tag Id used by JSON import format

                foreach (Topic topic in topics)
                {
                    Dictionary<int, MethodParam> newTagsByImportId;
                    Dictionary<int, MethodParam> existingTagsByImportId = null;
                    Method dtoTopic = MethodConverter.ImportExportToDtoTagDictionary(topic, out newTagsByImportId);
                    dtoTopic.WebService = dtoWebService;

                    // create a new topic. The topic name can't be an empty string and must be unique. 
                    bool useExisting = false;
                    string baseName = dtoTopic.Name + " Import";
                    int nameCounter = 0; // Once this counter is > 0 it will be added to the base name using this format: webServiceName (2)
                    // This uses the same naming scheme as for web services. For example, "Pump"
                    // becomes "Pump Import", then "Pump Import (1)". The lookup is by name across
                    // all web services, not just this one.
                    while (true)
                    {
                        // check if a topic with the same name already exists in this unit of work
                        var sameNameTopics = await unitOfWork.MethodRepository.GetByNameAsync(dtoTopic.Name).ConfigureAwait(false);
                        if (sameNameTopics == null || sameNameTopics.Count() == 0)
                        {
                            // no matching topic exists, we can create a new topic with this name
                            break;
                        }

                        // find an equal topic of the same web service with tags equal to the one being imported
                        Method equalTopic = this.FindEqualTopicForWebService(dtoWebService, sameNameTopics, dtoTopic);
                        // A name match with an equivalent topic is not enough. The tags must also
                        // match, and the comparer then returns the existing tags keyed by import
                        // ID for the mapping below.
                        if (equalTopic != null && TopicTagsAreEquivalent(equalTopic.Params, newTagsByImportId, out existingTagsByImportId))
                        {
                            dtoTopic = equalTopic;
                            useExisting = true;
                            break;
                        }

                        // unable to find an equivalent topic, must find a unique name to create a new one with
                        if (nameCounter == 0)
                        {
                            dtoTopic.Name = baseName;
                        }
                        else
                        {
                            dtoTopic.Name = String.Format("{0} ({1})", baseName, nameCounter);
                        }

                        ++nameCounter;
                    }

                    // Keys are the topic IDs from the import file. A missing ID maps to 0 here,
                    // but the topicsById.Add further down uses Value and throws on it. Two topics
                    // with the same import ID make Dictionary.Add throw ArgumentException.
                    topicNameMap.Add(topic.Id.GetValueOrDefault(), dtoTopic.Name);

                    // if a new topic is needed we create it next to the web service, otherwise we just remember which existing topic to use when connecting things
                    if (useExisting)
                    {
                        // add a mapping from the import format (which is JSON serializable) to the existing tags in the database for all new tags in the topic
                        if (existingTagsByImportId != null)
                        {
                            // Tags of a reused topic are mapped to the existing tag entities, so
                            // the import IDs resolve to IDs already in the database.
                            foreach(KeyValuePair<int, MethodParam> tagPair in existingTagsByImportId)
                            {
                                int existingId = tagPair.Key;
                                MethodParam existingTag = tagPair.Value;
                                tagImportIdMap.Add(existingId, existingTag);
                            }
                        }
                    }
                    else
                    {
                        // add all new topics and tags to the local database
                        await unitOfWork.MethodRepository.CreateAsync(dtoTopic).ConfigureAwait(false);

                        // add all new tags to our tag dictionary
                        if (newTagsByImportId != null)
                        {
                            foreach (KeyValuePair<int, MethodParam> tagPair in newTagsByImportId)
                            {
                                int newId = tagPair.Key;
                                MethodParam newTag = tagPair.Value;
                                tagImportIdMap.Add(newId, newTag);
                            }
                        }
                    }
                    // The key is the import-file ID. The value is the tracked entity, so it has no
                    // database ID yet. Real IDs are read only after the SaveChangesAsync that
                    // follows this loop.
                    topicsById.Add(topic.Id.Value, dtoTopic);
                    // The values are reset so nothing from the previous topic carries over into
                    // the next iteration.
                    newTagsByImportId = null;
                    existingTagsByImportId = null;
                }

                // Saving first is required. New topics and tags get their database IDs here, and
                // the ID maps built below read them.
                await unitOfWork.SaveChangesAsync().ConfigureAwait(false);

                // create a mapping between the original ID from the source database and the new ID in this database for all topics
                foreach (KeyValuePair<int, Method> topicPair in topicsById)
                {
                    // Maps an import-file topic ID to its database ID. The pair is either a newly
                    // created topic or an existing topic that was reused.
                    topicIdMap.Add(topicPair.Key, topicPair.Value.Id);
                }

                // create a mapping between the original ID from the source database and the new ID in this database for all tags
                foreach (KeyValuePair<int, MethodParam> tagPair in tagImportIdMap)
                {
                    // Maps an import-file tag ID to its database ID. Tags of reused topics point
                    // at the matched existing tags, and tags of new topics point at the freshly
                    // created ones.
                    tagIdMap.Add(tagPair.Key, tagPair.Value.Id);
                }
            }
        }

        private bool TopicTagsAreEquivalent(IEnumerable<MethodParam> existingTags, Dictionary<int, MethodParam> newTagsByImportId, out Dictionary<int, MethodParam> existingTagsByImportId)
        {
            return MethodParamComparer.AreEquivalent(newTagsByImportId, existingTags, out existingTagsByImportId);
        }

        private WebService FindEqualWebService(IEnumerable<WebService> webServices, WebService webService)
        {
            WebService result = null;
            if (webServices != null)
            {
                foreach (WebService existing in webServices)
                {
                    if (WebServiceComparer.AreEquivalent(existing, webService))
                    {
                        result = existing;
                        break;
                    }
                }
            }

            return result;
        }

        private Method FindEqualTopicForWebService(WebService webService, IEnumerable<Method> topics, Method topic)
        {
            Method result = null;
            if (topics != null)
            {
                foreach (Method existing in topics)
                {
                    // The web service is compared by reference. Only a topic attached to the same
                    // entity instance that the import resolved to can match.
                    if (existing.WebService == webService && MethodComparer.AreEquivalent(existing, topic))
                    {
                        result = existing;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The header carries the file version, which the version check reads back on upload,
        /// together with the connector identity fields.
        /// </summary>
        private ModuleProject CreateModuleProject()
        {
            ModuleProject project = new ModuleProject();
            var assemblyLocation = Assembly.GetExecutingAssembly().Location;
            FileVersionInfo version = FileVersionInfo.GetVersionInfo(assemblyLocation);
            project.Version = version.FileVersion;
            project.Name = _serviceIds.ConnectorServiceName;
            project.Category = ModuleProjectCategory.Connector;
            project.TypeId = _serviceIds.ConnectorTypeId;
            project.ServiceId = _serviceIds.ConnectorServiceId;
            return project;
        }
    }
}
