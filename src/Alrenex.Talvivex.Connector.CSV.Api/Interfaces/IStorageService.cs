using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Connector.CSV.Api.Interfaces
{
    /// <summary>
    /// Browses the folders and files under the CSV data folder.
    /// </summary>
    public interface IStorageService
    {
        Task<List<string>> GetFolderNamesAsync();
        Task<List<string>> GetFileNamesAsync(string folderName);
        Task<string> GetFileContentAsync(string folderName, string fileName);
    }
}
