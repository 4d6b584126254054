/*
 * Per-connection record for a client of the relay server: its channel, the options it chose, and
 * whether its log backlog was sent.
 */
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Common.Status;

public class OutgoingStatusStream
{
    public readonly IChannel Channel;

    public OutgoingStatusStream(IChannel channel)
    {
        Channel = channel;
    }

    public bool IsInitialised { get; set; }
    
    public IPC.Contracts.StatusProviderRequests.StreamingOptions Options { get; set; }
}
