/*
 * Fetches Settings by sending an empty GetSettingsRequest over an injected channel under the
 * Settings service and GetSettings request codes. The reply bytes are then deserialized into a
 * GetSettingsResponse, and its Settings are unwrapped.
 */
using System.Threading.Tasks;
using Alrenex.Talvivex.Common.IPC;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Connector.CSV.IPC.Contracts;
using Alrenex.Talvivex.Connector.CSV.IPC.Contracts.SettingsRequests;

namespace Alrenex.Talvivex.Connector.CSV.IPC.Client
{
    public class SettingsRpc : ISettingsRpc
    {
        private IChannel _channel;
        
        public SettingsRpc(IChannel channel)
        {
            this._channel = channel;
        }

        public async Task<Settings> GetSettingsAsync()
        {
            byte[] requestPayload = Serializer.Serialize(new GetSettingsRequest { });
            GetSettingsResponse response = Serializer.Deserialize<GetSettingsResponse>(
                await _channel.SendAndReceiveAsync(
                    (ushort)CSVConnectorServiceTypes.Settings,
                    (ushort)GetSettingsRequestTypes.GetSettings,
                    requestPayload
                )
            );
            // A null deserialized response yields null rather than an exception, so callers must
            // handle a null Settings.
            if (response != null)
            {
                return response.Settings;
            }
            return null;
        }
    }
}
