/*
 * Exports and imports the connector's configuration as ModuleProject packages. DownloadProject and
 * UploadProject move the whole configuration store as a zipped backup, while DownloadProjectFormat
 * and UploadProjectFormat move only topics as JSON in format ProjectFormatVersion, optionally
 * password-encrypted. Imports that carry content refuse to run while the data sink reports active
 * sessions, and refuse a project whose version is newer than this assembly's file version. JSON
 * imports either clear the store before adding topics or merge them into it, reusing equivalent
 * topics, renaming conflicting ones and reporting how imported topic ids map to stored ids and
 * names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alrenex.Talvivex.Common.IPC;
using Alrenex.Talvivex.Common.IPC.Contracts;
using ProjectRequests = Alrenex.Talvivex.Common.IPC.Contracts.ProjectRequests;
using Alrenex.Talvivex.Connector.CSV.Api.ImportExport;
using Alrenex.Talvivex.Connector.CSV.IPC.Contracts;
using Alrenex.Talvivex.Connector.CSV.Persistence.Interfaces;
using System.Diagnostics;
using System.Reflection;
using System.Text;




namespace Alrenex.Talvivex.Connector.CSV.Api
{
    public class ProjectService : IProjectService
    {
        /// <summary>
        /// The only format string DownloadProjectFormat produces; any other non-null requested
        /// format returns null. It is also written into the exported JSON's Format field.
        /// </summary>
        private const string ProjectFormatVersion = "2";
        private IUnitOfWorkFactory _unitOfWorkFactory;
        private ICommonServiceIDs _serviceIds;
        private Interfaces.IDataSinkService _dataSinkService;
        public ProjectService(IUnitOfWorkFactory unitOfWorkFactory, ICommonServiceIDs serviceIds, Interfaces.IDataSinkService dataSinkService)
        {
            _unitOfWorkFactory = unitOfWorkFactory;
            _serviceIds = serviceIds;
            _dataSinkService = dataSinkService;
        }

        /// <summary>
        /// Fills the package metadata from CreateModuleProject, sets Content to the zipped backup
        /// of the whole configuration store, and serializes the package. The work is synchronous
        /// and wrapped in a completed Task.
        /// </summary>
        public Task<byte[]> DownloadProject()
        {
            ModuleProject project = CreateModuleProject();
            
            using (IUnitOfWork unitOfWork = _unitOfWorkFactory.Create())
            {
                byte[] projectBackup = unitOfWork.CreateBackup();
                project.Content = ContentPackager.Zip(projectBackup);
            }

            byte[] result = Serializer.Serialize(project);
            return Task.FromResult(result);
        }
        
        /// <summary>
        /// Returns the executing assembly's file version string, which callers parse with
        /// Version.Parse; a string that does not parse makes the upload throw before any data
        /// changes.
        /// </summary>
        private String GetThisFileVersion()
        {
            var fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            return fileVersionInfo.FileVersion;
        }

        /// <summary>
        /// Raises a plain Exception whose message names the module, so callers see the refusal as
        /// an error rather than as an ApiResult code.
        /// </summary>
        private void ThrowIfSessionsAreActive()
        {
            if (_dataSinkService.HasActiveSessions())
            {
                throw new Exception($"{CommonCSV64.ModuleName} has active sessions. Stop tasks and live value clients and try again.");
            }
        }

        private void ThrowIfProjectVersionIsNewer(Version thisVersion, Version projectVersion)
        {
            // Exclude revision number when comparing
            // major + minor + build should only have changes if project format has changed 
            Version projectVersionCmp = new Version(projectVersion.Major, projectVersion.Minor, projectVersion.Build);
            // projectVersionCmp holds the project version and thisVersionCmp holds this file's
            // version, so the check throws when the project is newer.
            Version thisVersionCmp = new Version(thisVersion.Major, thisVersion.Minor, thisVersion.Build);

            if (projectVersionCmp > thisVersionCmp)
            {
                throw new Exception($"The connector project version is newer than the current version. Use {_serviceIds.ConnectorServiceName} Version {projectVersionCmp} or later to import this project.");
            }
        }

        /// <summary>
        /// Restores the configuration store from a legacy package. Non-null content is
        /// deserialized, version-checked, unzipped and restored. Null content calls
        /// RestoreBackup(null), the same call ReplaceProject uses to clear existing settings. The
        /// returned ApiResult is always newly constructed; failures surface as exceptions, not as
        /// result codes.
        /// </summary>
        public Task< ApiResult > UploadProject(byte[]? content)
        {
            // Throw exception if sessions are active, prevents file lock and unexpected module state
            ThrowIfSessionsAreActive();

            ApiResult result = new ApiResult();

            if ( content != null )
            {
                ModuleProject project = Serializer.Deserialize<ModuleProject>(content);
                Version thisVersion = Version.Parse(GetThisFileVersion());
                Version projectVersion = Version.Parse(project.Version);
                // The version check runs before Unzip and RestoreBackup, so a newer project leaves
                // the current store untouched.
                ThrowIfProjectVersionIsNewer(thisVersion, projectVersion);
                
                byte[] projectBackup = ContentPackager.Unzip(project.Content);
                using (IUnitOfWork unitOfWork = _unitOfWorkFactory.Create())
                {
                    unitOfWork.RestoreBackup(projectBackup);
                }
            }
            else
            {
                using (IUnitOfWork unitOfWork = _unitOfWorkFactory.Create())
                {
                    unitOfWork.RestoreBackup(null);
                }
            }

            return Task.FromResult(result);
        }

        /// <summary>
        /// A null formatVersion falls back to the full zipped backup, and every other option is
        /// ignored. Any other version except ProjectFormatVersion yields null. NoEncryption gives the
        /// plain JSON, PasswordEncryption the JSON encrypted with encryptionPassword, and
        /// MachineEncryption null. taskIdFilter, credentialsOption and networkHostOption are not read.
        /// </summary>
        public async Task<byte[]?> DownloadProjectFormat(
            string? formatVersion,
            List<int>? taskIdFilter,
            List<int>? topicIdFilter,
            ProjectFormatTypes.EncryptionOptionType encryptionOption,
            ProjectFormatTypes.CredentialsOptionType credentialsOption,
            ProjectFormatTypes.NetworkHostOptionType networkHostOption,
            string? encryptionPassword)
        {
            if (formatVersion is null)
            {
                return await DownloadProject();
            }
            else if (formatVersion != ProjectFormatVersion)
            {
                return null;
            }

            if (encryptionOption == ProjectFormatTypes.EncryptionOptionType.MachineEncryption)
            {
                return null;
            }

            ModuleProject project = CreateModuleProject();
            // DownloadProject keeps ConnectorServiceName as the package name, but the format
            // export names the package with ShortModuleName.
            project.Name = _serviceIds.ShortModuleName;

            Alrenex.Talvivex.Connector.CSV.Api.ImportExport.Project exportProject = new Alrenex.Talvivex.Connector.CSV.Api.ImportExport.Project();
            exportProject.Format = ProjectFormatVersion;
            exportProject.Version = project.Version;

            using (IUnitOfWork unitOfWork = _unitOfWorkFactory.Create())
            {
                IEnumerable<Persistence.Interfaces.DTO.Topic>? topics;
                
                // A null or empty topicIdFilter exports every stored topic. Otherwise topics are
                // fetched one by one in filter order, so a repeated id is exported twice.
                if (topicIdFilter is null || topicIdFilter.Count == 0)
                {
                    topics = await unitOfWork.TopicRepository.GetAllAsync().ConfigureAwait(false);
                }
                else
                {
                    List<Persistence.Interfaces.DTO.Topic> filteredTopics = new List<Persistence.Interfaces.DTO.Topic>();
                    foreach (var topicId in topicIdFilter)
                    {
                        Persistence.Interfaces.DTO.Topic? topic = await unitOfWork.TopicRepository.GetByIdAsync(topicId).ConfigureAwait(false);
                        filteredTopics.Add(topic);
                    }
                    topics = filteredTopics;
                }

                exportProject.Topics = TopicConverter.DtoToImportExport(topics, true);
                // Null properties are left out of the JSON, so unset optional fields do not appear
                // in the export.
                string projectAsJson = Newtonsoft.Json.JsonConvert.SerializeObject(exportProject, Newtonsoft.Json.Formatting.None,
                    new Newtonsoft.Json.JsonSerializerSettings
                    {
                        NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
                    });
                // Encoded as UTF-8 to match the decoding in UploadProjectFormat. Encryption, when
                // requested, wraps these bytes, and the outer ModuleProject is serialized the same
                // way as a legacy package.
                project.Content = Encoding.UTF8.GetBytes(projectAsJson);
                if (encryptionOption == ProjectFormatTypes.EncryptionOptionType.PasswordEncryption)
                {
                    project.Content = ContentPackager.Encrypt(project.Content, encryptionPassword);
                }
                return Serializer.Serialize(project);
            }
        }

        /// <summary>
        /// Null content clears the configuration through UploadProject. Otherwise the ModuleProject's
        /// content, decrypted with decryptionPassword when one is given, is read as UTF-8 JSON and
        /// version-checked before any data changes. replaceExisting then picks between a
        /// clear-then-add and a plain add.
        /// </summary>
        public async Task<ProjectRequests.UploadProjectFormatResponse> UploadProjectFormat(    byte[]? content,
                                                                                        bool replaceExisting,
                                                                                        string? decryptionPassword)
        {
            if (content is null)
            {
                ApiResult result = await UploadProject(null);
                return new ProjectRequests.UploadProjectFormatResponse { Result = result };
            }
            // The null branch above returns through UploadProject, which makes its own session
            // check, so this check covers only uploads that carry content.
            ThrowIfSessionsAreActive();
            // The content is the ModuleProject that DownloadProjectFormat returns.
            content = Serializer.Deserialize<ModuleProject>(content).Content;
            // A null or empty password skips decryption, so encrypted content uploaded without a
            // password reaches the JSON parser still encrypted.
            if (!string.IsNullOrEmpty(decryptionPassword))
            {
                content = ContentPackager.Decrypt(content, decryptionPassword);
            }

            Alrenex.Talvivex.Connector.CSV.Api.ImportExport.Project importProject = Newtonsoft.Json.JsonConvert.DeserializeObject<Alrenex.Talvivex.Connector.CSV.Api.ImportExport.Project>(Encoding.UTF8.GetString(content));

            var thisVersion = Version.Parse(GetThisFileVersion());
            var projectVersion = Version.Parse(importProject.Version);
            // Checked before the replaceExisting branch, so a project from a newer version is
            // rejected before ReplaceProject clears the store.
            ThrowIfProjectVersionIsNewer(thisVersion, projectVersion);

            if (replaceExisting)
            {
                return await ReplaceProject(importProject);
            }
            return await AddToProject(importProject);
        }

        /// <summary>
        /// Clears the store in one unit of work and disposes it before a second one adds the
        /// imported topics; if adding fails, the store stays cleared. ResultCode starts at -1 and
        /// becomes 0 only after the topics are saved, and any exception propagates instead of a
        /// response with -1 being returned.
        /// </summary>
        private async Task< ProjectRequests.UploadProjectFormatResponse > ReplaceProject(Alrenex.Talvivex.Connector.CSV.Api.ImportExport.Project project)
        {
            var response = new ProjectRequests.UploadProjectFormatResponse();
            response.Result = new ApiResult();
            response.Result.ResultCode = -1;
            response.TopicIdMap = new Dictionary<int, int>();
            response.TopicNameMap = new Dictionary<int, string>();

            // Clear existing settings from config db
            using (IUnitOfWork unitOfWork = _unitOfWorkFactory.Create())
            {
                unitOfWork.RestoreBackup(null);
            }

            using (IUnitOfWork unitOfWork = _unitOfWorkFactory.Create())
            {
                await AddTopicsToProjectAndSave(unitOfWork, project, response.TopicIdMap, response.TopicNameMap).ConfigureAwait(false);
            }

            response.Result.ResultCode = 0;
            return response;
        }

        /// <summary>
        /// Adds the imported topics in a single unit of work and keeps every existing topic.
        /// AddTopicsToProjectAndSave resolves names that collide with stored topics.
        /// </summary>
        private async Task<ProjectRequests.UploadProjectFormatResponse> AddToProject(Alrenex.Talvivex.Connector.CSV.Api.ImportExport.Project project)
        {
            var response = new ProjectRequests.UploadProjectFormatResponse();
            response.Result = new ApiResult();
            response.Result.ResultCode = -1;
            response.TopicIdMap = new Dictionary<int, int>();
            response.TopicNameMap = new Dictionary<int, string>();

            using (IUnitOfWork unitOfWork = _unitOfWorkFactory.Create())
            {
                await AddTopicsToProjectAndSave(unitOfWork, project, response.TopicIdMap, response.TopicNameMap);
            }

            response.Result.ResultCode = 0;
            return response;
        }

        /// <summary>
        /// Stores each imported topic, or reuses an equivalent one, then saves once and fills the
        /// caller's maps. topicNameMap maps each import id to the final name, and topicIdMap maps
        /// it to the stored topic's Id, read after SaveChangesAsync. A null Topics list saves
        /// without changes and leaves both maps empty. A repeated import id makes Dictionary.Add
        /// throw ArgumentException.
        /// </summary>
        private async Task AddTopicsToProjectAndSave(
            IUnitOfWork unitOfWork,
            Alrenex.Talvivex.Connector.CSV.Api.ImportExport.Project project,
            Dictionary<int, int> topicIdMap,
            Dictionary<int, string> topicNameMap)
        {
            Dictionary<int, Persistence.Interfaces.DTO.Topic> topicsById = new Dictionary<int, Persistence.Interfaces.DTO.Topic>();

            if (project.Topics is not null)
            {
                foreach (var topicImportExport in project.Topics)
                {
                    Persistence.Interfaces.DTO.Topic topic = TopicConverter.ImportExportToDto(topicImportExport);

                    var useExisting = false;
                    var baseName = topic.Name + " Import";
                    int nameCounter = 0;

                    // Tries candidate names until one is free or is held by an equivalent topic.
                    // For "Pump" with a different "Pump" stored, the next candidates are "Pump
                    // Import", then "Pump Import (1)", "Pump Import (2)" and so on. An equivalent
                    // topic found under any candidate is reused instead of creating a new one.
                    while (true)
                    {
                        var existingTopics = await unitOfWork.TopicRepository.GetByNameAsync(topic.Name).ConfigureAwait(false);
                        
                        if (existingTopics is null || existingTopics.Count() == 0)
                        {
                            break;
                        }

                        var equalTopic = FindEqualTopic(existingTopics, topic);
                        
                        if (equalTopic is not null)
                        {
                            topic = equalTopic;
                            useExisting = true;
                            break;
                        }

                        topic.Name = nameCounter == 0 ? baseName : string.Format("{0} ({1})", baseName, nameCounter);
                        nameCounter++;
                    }

                    // The name map keys a missing import id as 0, while topicsById below reads
                    // Id.Value, which throws InvalidOperationException when the id is null.
                    topicNameMap.Add(topicImportExport.Id.GetValueOrDefault(), topic.Name);

                    if (!useExisting)
                    {
                        // Reused topics are already stored, so only new or renamed topics are
                        // created.
                        await unitOfWork.TopicRepository.CreateAsync(topic).ConfigureAwait(false);
                    }

                    topicsById.Add(topicImportExport.Id.Value, topic);
                }
            }

            // Saved before the id map is built, so newly created topics report the Id they hold
            // after saving.
            await unitOfWork.SaveChangesAsync().ConfigureAwait(false);

            foreach (var pair in topicsById)
            {
                topicIdMap.Add(pair.Key, pair.Value.Id);
            }
        }

        /// <summary>
        /// Returns the first topic, in enumeration order, that TopicComparer.AreEquivalent matches
        /// with the imported one. Returns null when there is no match or the sequence is null.
        /// </summary>
        private Persistence.Interfaces.DTO.Topic? FindEqualTopic(IEnumerable<Persistence.Interfaces.DTO.Topic> topics, Persistence.Interfaces.DTO.Topic topic)
        {
            if (topics is not null)
            {
                foreach (var t in topics)
                {
                    if (Alrenex.Talvivex.Connector.CSV.Api.Common.TopicComparer.AreEquivalent(t, topic))
                    {
                        return t;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Fills the package metadata from the assembly file version and the service ids, and
        /// leaves Content for the caller to set.
        /// </summary>
        private ModuleProject CreateModuleProject()
        {
            ModuleProject result = new ModuleProject();
            FileVersionInfo fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            result.Version = fileVersionInfo.FileVersion;
            result.Name = _serviceIds.ConnectorServiceName;
            result.Category = ModuleProjectCategory.Connector;
            result.TypeId = _serviceIds.ConnectorTypeId;
            result.ServiceId = _serviceIds.ConnectorServiceId;
            return result;
        }
    }
}
