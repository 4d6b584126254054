/*
 * Wraps a list of data points as a single protobuf message in field 1, so it can be sent as one
 * value.
 */
namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    using System.Collections.Generic;
    using ProtoBuf;

    [ProtoContract]
    public class DataPointCollection
    {
        [ProtoMember(1)]
        public List<DataPoint> DataPoints { get; set; }
    }
}
