/*
 * Holds a format string, a version string and an array of export topics.
 */
namespace Alrenex.Talvivex.Connector.CSV.Api.ImportExport
{
    public class Project
    {
        public string Format { get; set; }

        public string Version { get; set; }

        public Topic[] Topics { get; set; }
    }
}
