/*
 * Serves the storage target over IPC by mapping each operation ID on the route to one call on the
 * injected storage service. For every handled operation it reads a typed request from the payload,
 * awaits the service, wraps the result in the matching response type, serializes it and sends it
 * back on the incoming route. Nothing is kept per channel, so the connect and disconnect hooks are
 * empty.
 */
using Alrenex.Talvivex.Common.IPC;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Connector.CSV.Api.Interfaces;
using Alrenex.Talvivex.Connector.CSV.IPC.Contracts;
using Alrenex.Talvivex.Connector.CSV.IPC.Contracts.StorageRequests;
using System;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Connector.CSV.IPC.Server
{
    public class StorageServiceDispatch : IOperationDispatchConcurrent
    {
        private IStorageService _service;

        public StorageServiceDispatch(IStorageService service)
        {
            _service = service;
        }

        public async Task<int> DispatchToOperation(IChannel stream, RpcRoute route, byte[] payload)
        {
            switch (route.OperationId)
            {
                case CommonCSV.OpIdGetFolderNames:
                    var requestGetFolderNames = Serializer.Deserialize<GetFolderNamesRequest>(payload);
                    var responseGetFolderNames = new GetFolderNamesResponse()
                    {
                        FolderNames = await this._service.GetFolderNamesAsync()
                    };
                    var bytesGetFolderNames = Serializer.Serialize(responseGetFolderNames);
                    stream.Send(route, bytesGetFolderNames);
                    break;
                case CommonCSV.OpIdGetFileNames:
                    // Unlike the folder listing, this request carries an argument: the folder
                    // whose file names are returned.
                    var requestGetFileNames = Serializer.Deserialize<GetFileNamesRequest>(payload);
                    var responseGetFileNames = new GetFileNamesResponse()
                    {
                        FileNames = await this._service.GetFileNamesAsync(requestGetFileNames.FolderName)
                    };
                    var bytesGetFileNames = Serializer.Serialize(responseGetFileNames);
                    stream.Send(route, bytesGetFileNames);
                    break;
                case CommonCSV.OpIdGetFileContent:
                    // The content lookup needs both the folder name and the file name from the
                    // request.
                    var requestGetFileContent = Serializer.Deserialize<GetFileContentRequest>(payload);
                    var responseGetFileContent = new GetFileContentResponse()
                    {
                        FileContent = await this._service.GetFileContentAsync(
                            requestGetFileContent.FolderName, requestGetFileContent.FileName)
                    };
                    var bytesGetFileContent = Serializer.Serialize(responseGetFileContent);
                    stream.Send(route, bytesGetFileContent);
                    break;
                default:
                    // An unknown operation ID throws before anything is sent, so the caller gets
                    // no response for it.
                    throw new InvalidOperationException("Unexpected operation Id " + route.OperationId.ToString());
            }

            // Every handled operation returns 0, and failures reach the caller as exceptions
            // rather than as a code.
            return 0;
        }

        public void OnChannelConnected(IChannel channel)
        { }
        public void OnChannelDisconnected(IChannel channel)
        { }
    }
}
