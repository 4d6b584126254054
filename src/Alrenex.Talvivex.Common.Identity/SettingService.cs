/*
 * Looks up a setting by name through a unit of work created for each call. It returns the stored
 * value, or null when the repository finds no setting with that name.
 */
using Alrenex.Talvivex.Common.UserStore.Interfaces;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Common.Identity
{
    public class SettingService : ISettingService
    {
        IUnitOfWorkFactory _unitOfWorkFactory;
        public SettingService(IUnitOfWorkFactory unitOfWorkFactory)
        {
            _unitOfWorkFactory = unitOfWorkFactory;
        }
        public async Task<string> GetSettingAsync(string name)
        {
            // The unit of work is disposed when this block exits, including on the early return.
            using (var unitOfWork = _unitOfWorkFactory.Create())
            {
                var setting = await unitOfWork.SettingRepository.GetByNameAsync(name);
                if (setting != null)
                    return setting.Value;
            }
            return null;
        }
    }
}
