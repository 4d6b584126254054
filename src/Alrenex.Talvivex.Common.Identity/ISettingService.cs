/*
 * Reads a named setting's value as a string, asynchronously.
 */
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Common.Identity
{
    public interface ISettingService
    {
        Task<string> GetSettingAsync(string name);
    }
}
