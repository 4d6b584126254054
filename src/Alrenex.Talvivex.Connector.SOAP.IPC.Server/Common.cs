/*
 * Declares an empty public class with no members.
 */
namespace Alrenex.Talvivex.Connector.SOAP.IPC.Server
{
    public class Common
    {
    }
}
