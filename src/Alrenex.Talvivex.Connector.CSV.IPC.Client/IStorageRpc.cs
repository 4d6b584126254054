/*
 * Contract for browsing storage: list folder names, list one folder's file names, then read a
 * file's content as text.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Connector.CSV.IPC.Client
{
    public interface IStorageRpc
    {
        Task<List<string>> GetFolderNamesAsync();
        Task<List<string>> GetFileNamesAsync(string folderName);
        Task<string> GetFileContentAsync(string folderName, string fileName);
    }
}
