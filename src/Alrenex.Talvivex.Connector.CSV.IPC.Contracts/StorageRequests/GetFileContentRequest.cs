/*
 * Protobuf pair for reading a stored file: the request names a folder and file, the response
 * returns the file's content as one string.
 */
using Alrenex.Talvivex.Common.IPC.Contracts;
using ProtoBuf;

namespace Alrenex.Talvivex.Connector.CSV.IPC.Contracts.StorageRequests
{
    [ProtoContract]
    public class GetFileContentRequest
    {
        [ProtoMember(1)]
        public string FolderName;

        [ProtoMember(2)]
        public string FileName;
    }

    [ProtoContract]
    public class GetFileContentResponse
    {
        [ProtoMember(1)]
        public string FileContent;
    }
}
