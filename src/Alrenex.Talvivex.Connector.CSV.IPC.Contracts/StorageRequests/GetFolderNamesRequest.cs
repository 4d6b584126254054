/*
 * Protobuf pair for listing stored folders; the request has no members and the response carries
 * the folder names.
 */
using System.Collections.Generic;
using Alrenex.Talvivex.Common.IPC.Contracts;
using ProtoBuf;

namespace Alrenex.Talvivex.Connector.CSV.IPC.Contracts.StorageRequests
{
    [ProtoContract]
    public class GetFolderNamesRequest
    {
    }

    [ProtoContract]
    public class GetFolderNamesResponse
    {
        [ProtoMember(1)]
        public List<string> FolderNames;
    }
}
