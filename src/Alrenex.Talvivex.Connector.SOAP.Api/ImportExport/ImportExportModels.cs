namespace Alrenex.Talvivex.Connector.SOAP.Api.ImportExport
{
}
