/*
 * Declares a registry of web service proxies keyed by web service id. It hands out a proxy for an
 * id and reports whether it was newly created, and it removes, looks up and validates credentials
 * against proxies.
 */
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.Ops.Interfaces
{
    public interface IWebServiceProxyContainer
    {
        void GetOrCreateProxy(int webServiceId, string name, WebService.AuthenticationType authentication, DataTerminalCredentials credentials, string oauthAuthorizationUrl, string oauthClientId, string oauthClientSecret, out IWebServiceProxy resultProxy, out bool isNewProxy);
        void RemoveProxy(IWebServiceProxy proxy);
        IWebServiceProxy GetProxy(int webServiceId);
        bool ValidateProxy(int webServiceId, string username, string password);
    }
}
