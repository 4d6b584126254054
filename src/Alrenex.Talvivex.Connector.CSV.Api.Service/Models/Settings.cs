/*
 * Web API settings model, carrying only the data root folder.
 */
namespace Alrenex.Talvivex.Connector.CSV.WebApi.Models
{
    public class Settings
    {
        public string DataRootFolder { get; set; }
    }
}
