/*
 * Process entry point; ApiHost.Run starts the web host and blocks until shutdown.
 */
namespace Alrenex.Talvivex.Connector.CSV.WebApi
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var apiHost = new ApiHost();
            apiHost.Run(args);
        }
    }
}
