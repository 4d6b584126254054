using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.Api.Interfaces
{
    /// <summary>
    /// The data sink (IPC target 3), as the project and data terminal services see it.
    /// </summary>
    public interface IDataSinkService : IDataSink
    {
        bool HasActiveSessions();
        void KeepAlive(ModuleActiveStateType activeState);
    }
}
