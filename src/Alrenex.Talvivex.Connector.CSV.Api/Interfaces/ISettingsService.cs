using System.Threading.Tasks;
using Settings = Alrenex.Talvivex.Connector.CSV.IPC.Contracts.Settings;

namespace Alrenex.Talvivex.Connector.CSV.Api.Interfaces
{
    /// <summary>
    /// The module settings (the CSV data root folder).
    /// </summary>
    public interface ISettingsService
    {
        Task<Settings> GetSettingsAsync();
    }
}
