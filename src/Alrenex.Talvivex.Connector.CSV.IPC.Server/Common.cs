/*
 * Declares an empty public class with a constructor that does nothing.
 */
namespace Alrenex.Talvivex.Connector.CSV.IPC.Server
{
    public class Common
	{
        public Common()
        { }
    }
}
