/*
 * Request body for topic import: the JSON text and the item ids passed alongside it.
 */
using System.Collections.Generic;

namespace Alrenex.Talvivex.Connector.CSV.WebApi.Models
{
    public class ImportJsonParams
    {
        public string Json { get; set; }
        public List<int> ItemFilterIds { get; set; }
    }
}
