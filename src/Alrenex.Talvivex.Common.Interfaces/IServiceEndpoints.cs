using System;

namespace Alrenex.Talvivex.Common.Interfaces
{
    /// <summary>
    /// A registered service endpoint; disposing it removes the registration.
    /// </summary>
    public interface IServiceEndpoint : IDisposable
    {
        Guid ServiceId { get; }
    }

    /// <summary>
    /// Where the processes of a connector find each other.
    /// </summary>
    public interface IServiceEndpoints
    {
        bool IsKubernetes { get; }
        int GetPort(Guid serviceId);
        string GetApiServiceUrl(Guid apiServiceId);
        IServiceEndpoint CreateServiceEndpoint(string name, Guid serviceId, int port, ILogger logger);
    }
}
