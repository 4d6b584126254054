/*
 * Answers project requests on a channel: DispatchToOperation picks a handler by the route's
 * operation id, deserializes the payload, awaits the matching IProjectService call, serializes the
 * reply and sends it on the same channel and route. Exceptions from deserialization or the service
 * are not caught here, so no reply is sent for that request. No per-channel state is kept, so the
 * connect and disconnect notifications do nothing.
 */
using System;
using Alrenex.Talvivex.Common.IPC.Contracts;
using System.Threading.Tasks;
using Alrenex.Talvivex.Common.IPC.Contracts.Helpers;
using Alrenex.Talvivex.Common.IPC.Contracts.ProjectRequests;

namespace Alrenex.Talvivex.Common.IPC.Server
{
    public class ProjectServiceDispatch : IOperationDispatchConcurrent
    {
        /// <summary>
        /// Service that does the work for every operation; set once in the constructor and never
        /// replaced.
        /// </summary>
        IProjectService _projectService;

        public ProjectServiceDispatch(IProjectService projectService)
        {
            _projectService = projectService;
        }
        #region IDispatchToService Members

        public async Task<int> DispatchToOperation(IChannel stream, RpcRoute route, byte[] payload)
        {
            switch (route.OperationId)
            {
                // Operation ids arrive as ushort, so each enum member is cast to match.
                case (ushort)ProjectServiceOperations.DownloadProject:
                    Serializer.Deserialize<DownloadProjectRequest>(payload);
                    {
                        // Result is Success with a null message whenever DownloadProject returns;
                        // if it throws, the reply is skipped.
                        DownloadProjectResponse response = new DownloadProjectResponse
                        {
                            Content = await _projectService.DownloadProject(),
                            Result = new ApiResult {ResultCode = (int)ApiResultCode.Success,Message = null},
                        };
                        byte[] responsePayload = Serializer.Serialize(response);
                        stream.Send(route, responsePayload);
                    }
                    break;

                case (ushort)ProjectServiceOperations.UploadProject:
                    {
                        UploadProjectResponse response = new UploadProjectResponse();
                        UploadProjectRequest request = Serializer.Deserialize<UploadProjectRequest>(payload);
                        // Unlike the download cases, the service's own ApiResult is passed
                        // through, so a failed upload reaches the client with its code and
                        // message.
                        ApiResult result = await _projectService.UploadProject(request.Content);

                        response.Result = result;
                        byte[] responsePayload = Serializer.Serialize(response);
                        stream.Send(route, responsePayload);
                    }
                    break;
                case (ushort)ProjectServiceOperations.DownloadProjectFormat:
                    {
                        var request = Serializer.Deserialize<DownloadProjectFormatRequest>(payload);
                        // All seven request fields are forwarded in order; the filters and options
                        // are interpreted by the service, not here.
                        DownloadProjectFormatResponse response = new DownloadProjectFormatResponse
                        {
                            Content = await _projectService.DownloadProjectFormat(request.FormatVersion,request.TaskIdFilter, request.TopicIdFilter,request.EncryptionOption,request.CredentialsOption,request.NetworkHostOption,request.EncryptionPassword),
                            Result = new ApiResult { ResultCode = (int)ApiResultCode.Success, Message = null },
                        };
                        byte[] responsePayload = Serializer.Serialize(response);
                        stream.Send(route, responsePayload);
                    }
                    break;
                case (ushort)ProjectServiceOperations.UploadProjectFormat:
                    {
                        var request = Serializer.Deserialize<UploadProjectFormatRequest>(payload);
                        var result = await _projectService.UploadProjectFormat(request.Content, request.ReplaceExisting, request.DecryptionPassword);
                        // The service result is serialized as it stands, with no response wrapper
                        // around it, so the client must expect that type for this operation.
                        byte[] responsePayload = Serializer.Serialize(result);
                        stream.Send(route, responsePayload);
                    }
                    break;
                default:
                    // Unknown ids throw instead of replying.
                    throw new InvalidOperationException("Unexpected operation Id " + route.OperationId);
            }
            // Returns 0 for every handled operation; the value carries no status.
            return 0;
        }

        public void OnChannelConnected(IChannel channel)
        {
        }
        public void OnChannelDisconnected(IChannel channel)
        {
        }
      
        #endregion
    }
}
