/*
 * Serves the connector's settings, which consist only of the CSV data root folder passed to the
 * constructor.
 */
using System.Threading.Tasks;
using Alrenex.Talvivex.Connector.CSV.Api.Interfaces;
using Alrenex.Talvivex.Connector.CSV.IPC.Contracts;
using Alrenex.Talvivex.Common.Interfaces;
using Settings = Alrenex.Talvivex.Connector.CSV.IPC.Contracts.Settings;

namespace Alrenex.Talvivex.Connector.CSV.Api
{
    public class SettingsService : ISettingsService
    {
        private string _csvDataFolder;
        private ILogger _logger;

        public SettingsService(string csvDataFolder, ILogger logger)
        {
            _csvDataFolder = csvDataFolder;
            _logger = logger;
        }

        /// <summary>
        /// Builds a new Settings object on each call, so a caller that changes it does not affect
        /// later results.
        /// </summary>
        public Task<Settings> GetSettingsAsync()
        {
            Settings settings = new Settings();
            settings.DataRootFolder = _csvDataFolder;
            return Task.FromResult(settings);
        }
    }
}
