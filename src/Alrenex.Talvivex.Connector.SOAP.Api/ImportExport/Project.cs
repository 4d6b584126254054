/*
 * Root of an import/export document holding its web services.
 */
namespace Alrenex.Talvivex.Connector.SOAP.Api.ImportExport
{
	public class Project
	{
		public string Format { get; set; }
		public string Version { get; set; }
		public WebService[] WebServices { get; set; }
	}
}
