/*
 * Protobuf pair for listing stored files: the request names the folder, the response returns the
 * file names in it.
 */
using Alrenex.Talvivex.Common.IPC.Contracts;
using ProtoBuf;
using System.Collections.Generic;

namespace Alrenex.Talvivex.Connector.CSV.IPC.Contracts.StorageRequests
{
    [ProtoContract]
    public class GetFileNamesRequest
    {
        [ProtoMember(1)]
        public string FolderName;
    }

    [ProtoContract]
    public class GetFileNamesResponse
    {
        [ProtoMember(1)]
        public List<string> FileNames;
    }
}
