/*
 * Holds a provider id, name, service Guid and IP address, without protobuf contract attributes.
 */
using System;
using System.Net;

namespace Alrenex.Talvivex.Common.IPC.Contracts {
    public class DownstreamStatusProvider {
        public int ProviderId { get; set; }
        public string Name { get; set; }
        public Guid ServiceId { get; set; }
        public IPAddress ServiceIpAddress { get; set; }
    }
}
