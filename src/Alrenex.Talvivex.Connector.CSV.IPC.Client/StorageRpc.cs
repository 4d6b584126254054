/*
 * Reads folder names, file names and file contents through an injected channel. Each method
 * serializes a request object and sends it with the Storage service code and a per-operation
 * request code. It then awaits the raw reply, deserializes it into the matching response type and
 * returns one property of it. The methods share no state besides the channel, and nothing here
 * enforces an order between them.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Alrenex.Talvivex.Common.IPC;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Connector.CSV.IPC.Contracts;
using Alrenex.Talvivex.Connector.CSV.IPC.Contracts.StorageRequests;

namespace Alrenex.Talvivex.Connector.CSV.IPC.Client
{
    public class StorageRpc : IStorageRpc
    {
        /// <summary>
        /// Set once by the constructor and reused by all three requests.
        /// </summary>
        private IChannel _channel;
        
        public StorageRpc(IChannel channel)
        {
            this._channel = channel;
        }

        public async Task<List<string>> GetFolderNamesAsync()
        {
            // The request carries no fields; only the two header codes select the operation.
            byte[] requestPayload = Serializer.Serialize(new GetFolderNamesRequest());
            GetFolderNamesResponse response = Serializer.Deserialize<GetFolderNamesResponse>(
                await _channel.SendAndReceiveAsync(
                    (ushort)CSVConnectorServiceTypes.Storage,
                    (ushort)GetFolderNamesRequestTypes.GetFolderNames,
                    requestPayload
                )
            );
            // A null response becomes a null list, so callers cannot tell it apart from a reply
            // whose FolderNames is null.
            if (response != null)
            {
                return response.FolderNames;
            }
            return null;
        }

        public async Task<List<string>> GetFileNamesAsync(string folderName)
        {
            byte[] requestPayload = Serializer.Serialize(new GetFileNamesRequest { FolderName = folderName });
            GetFileNamesResponse response = Serializer.Deserialize<GetFileNamesResponse>(
                await _channel.SendAndReceiveAsync(
                    (ushort)CSVConnectorServiceTypes.Storage,
                    (ushort)GetFileNamesRequestTypes.GetFileNames,
                    requestPayload
                )
            );
            if (response != null)
            {
                return response.FileNames;
            }
            return null;
        }

        public async Task<string> GetFileContentAsync(string folderName, string fileName)
        {
            // Both names go in one request, and the content comes back whole as a single string.
            byte[] requestPayload = Serializer.Serialize(new GetFileContentRequest { FolderName = folderName, FileName = fileName });
            GetFileContentResponse response = Serializer.Deserialize<GetFileContentResponse>(
                await _channel.SendAndReceiveAsync(
                    (ushort)CSVConnectorServiceTypes.Storage,
                    (ushort)GetFileContentRequestTypes.GetFileContent,
                    requestPayload
                )
            );
            if (response != null)
            {
                return response.FileContent;
            }
            return null;
        }
    }
}
