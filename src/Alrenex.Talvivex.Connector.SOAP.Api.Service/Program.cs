/*
 * Entry point that runs the API host with the command-line arguments.
 */
namespace Alrenex.Talvivex.Connector.SOAP.WebApi
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var host = new ApiHost();
            host.Run(args);
        }
    }
}
