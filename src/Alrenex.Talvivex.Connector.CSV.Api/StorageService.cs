/*
 * Browses the CSV data folder named in CsvConfiguration: it lists the folder's subfolder names,
 * lists the file names in one subfolder, and reads one file's text. Folder and file names from
 * callers are cut to their last path segment with Path.GetFileName, and "." or ".." are refused,
 * so lookups resolve to entries directly inside one subfolder of the data folder. Empty names
 * throw, while file-system errors are caught, logged and returned as an empty list or null
 * content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Alrenex.Talvivex.Connector.CSV.Api.Interfaces;
using Alrenex.Talvivex.Connector.CSV.IPC.Contracts;
using Alrenex.Talvivex.Common.Interfaces;
using Settings = Alrenex.Talvivex.Connector.CSV.IPC.Contracts.Settings;

namespace Alrenex.Talvivex.Connector.CSV.Api
{
    public class StorageService : IStorageService
    {
        private CsvConfiguration _csvConfiguration;
        private ILogger _logger;

        public StorageService(CsvConfiguration csvConfiguration, ILogger logger)
        {
            _csvConfiguration = csvConfiguration;
            _logger = logger;
        }

        public Task<List<string>?> GetFolderNamesAsync()
        {
            // Stays empty, not null, when the data folder is missing or enumeration fails.
            List<string>? names = new List<string>();

            try
            {
                if (Directory.Exists(_csvConfiguration.CsvDataFolder))
                {
                    string[] folders = Directory.GetDirectories(_csvConfiguration.CsvDataFolder);
                    foreach (string folder in folders)
                    {
                        names.Add(Path.GetFileName(folder));
                    }
                    // string.CompareTo sorts the names in culture-sensitive ascending order.
                    names.Sort((a, b) => { return a.CompareTo(b);});
                }
            }
            catch (Exception)
            {
                _logger.LogError("Failed to enumerate folders in {0}", _csvConfiguration.CsvDataFolder);
            }
            return Task.FromResult(names);
        }

        public Task<List<string>?> GetFileNamesAsync(string folderName)
        {
            // Thrown before the try block, so this exception reaches the caller instead of being
            // logged.
            if (string.IsNullOrEmpty(folderName))
                throw new Exception("The requested folder name is empty.");

            List<string>? names = new List<string>();

            try
            {
                // Ensure that name only contains file name not path
                folderName = Path.GetFileName(folderName);

                // folderName is by now only its last segment, so "plant/line1" has become "line1",
                // and path names a direct child of the data folder.
                string path = Path.Combine(_csvConfiguration.CsvDataFolder, folderName);
                // "." and ".." survive GetFileName and would name the data folder itself or its
                // parent, so they take the warning branch.
                if (folderName != "." && folderName != ".." && Directory.Exists(path))
                {
                    string[] allFiles = Directory.GetFiles(path);
                    foreach (string file in allFiles)
                    {
                        names.Add(Path.GetFileName(file));
                    }
                    //  List the most recent file at top
                    names.Sort((a, b) => { return b.CompareTo(a);});
                }
                else
                {
                    _logger.LogWarning("CSV data folder for requested files does not exist.");
                }
            }
            catch (Exception)
            {
                _logger.LogError("Failed to enumerate files in {0}", _csvConfiguration.CsvDataFolder);
            }
            return Task.FromResult(names);
        }

        /// <summary>
        /// Returns the whole file text. The result is null when the folder name is "." or "..", the
        /// file cannot be read, or any other exception occurs; empty names throw before the try.
        /// </summary>
        public async Task<string?> GetFileContentAsync(string folderName, string fileName)
        {
            if (string.IsNullOrEmpty(folderName))
                throw new Exception("The requested folder name is empty.");

            if (string.IsNullOrEmpty(fileName))
                throw new Exception("The requested file name is empty.");

            string? content = null;

            try
            {
                // Ensure that names only contain file names not paths
                folderName = Path.GetFileName( folderName );
                // File names are cut to their last segment in the same way, so "x/report.csv"
                // reads "report.csv" from the chosen subfolder.
                fileName = Path.GetFileName( fileName );

                if (folderName == "." || folderName == "..")
                    return content;

                content = await File.ReadAllTextAsync(Path.Combine(_csvConfiguration.CsvDataFolder, folderName, fileName));
            }
            catch (Exception)
            {
                _logger.LogError("Failed to read CSV file content");
            }
            return content;
        }
    }
}
