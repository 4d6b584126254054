/*
 * Contract for fetching a Settings object asynchronously; SettingsRpc implements it over a
 * channel.
 */
using System.Threading.Tasks;
using Alrenex.Talvivex.Connector.CSV.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.CSV.IPC.Client
{
    public interface ISettingsRpc
    {
        Task<Settings> GetSettingsAsync();
    }
}
