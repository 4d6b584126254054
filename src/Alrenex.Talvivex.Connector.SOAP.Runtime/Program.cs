/*
 * Builds the service from configuration, then initializes it before running it.
 */
namespace Alrenex.Talvivex.Connector.SOAP.Runtime
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            Service platformServiceWorker = new Service(new AppSettings());
            platformServiceWorker.Initialize();

            platformServiceWorker.Run();
        }
    }
}
