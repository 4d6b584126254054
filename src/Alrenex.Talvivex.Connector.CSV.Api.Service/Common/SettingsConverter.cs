using Alrenex.Talvivex.Connector.CSV.IPC.Contracts;
using Alrenex.Talvivex.Connector.CSV.WebApi.Models;

namespace Alrenex.Talvivex.Connector.CSV.WebApi.Common
{
    /// <summary>
    /// Converts from a IPC Contract object to a Web API Model object
    /// </summary>
    public class SettingsConverter
    {
        /// <summary>
        /// Converts a IPC Contract object to a Web API Model object.
        /// </summary>
        /// <param name="contractSettings">Object to convert</param>
        /// <returns>Converted object or null if conversion failed</returns>
        public static Models.Settings ContractToModel(IPC.Contracts.Settings contractSettings)
        {
            // A null contract gives a null model, which the controller serialises as JSON null.
            if (contractSettings == null)
            {
                return null;
            }

            return new Models.Settings()
            {
                DataRootFolder = contractSettings.DataRootFolder
            };
        }
    }
}
