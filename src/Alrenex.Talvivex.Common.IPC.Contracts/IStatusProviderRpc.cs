/*
 * Client view of a status provider: fetch a status node by id and set streaming options on a
 * channel.
 */
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    public interface IStatusProviderRpc
    {
        Task<StatusNode> GetStatusAsync(int id);
        Task<StatusProviderRequests.StreamingOptions> SetStreamingOptions(IChannel stream, StatusProviderRequests.StreamingOptions options);
    }
}
