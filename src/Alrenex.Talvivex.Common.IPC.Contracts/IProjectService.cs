/*
 * Project import and export as byte arrays: a plain download and upload, plus versions that take a
 * format version, task and topic filters, encryption, credentials and network-host options, and a
 * password.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    public interface IProjectService
    {
        Task<byte[]> DownloadProject();
        Task<ApiResult> UploadProject(byte[] content);
        Task<byte[]> DownloadProjectFormat(string formatVersion, List<int> taskIdFilter, List<int> topicIdFilter, ProjectFormatTypes.EncryptionOptionType encryptionOption, ProjectFormatTypes.CredentialsOptionType credentialsOption, ProjectFormatTypes.NetworkHostOptionType networkHostOption, string encryptionPassword);
        /// <summary>
        /// Reports through UploadProjectFormatResponse instead of ApiResult and takes a
        /// replaceExisting flag.
        /// </summary>
        Task<ProjectRequests.UploadProjectFormatResponse> UploadProjectFormat(byte[] content, bool replaceExisting, string decryptionPassword);
    }
}
