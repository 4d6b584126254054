using System.Collections.Generic;
using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    /// <summary>
    /// Composition of data values.
    /// </summary>
    [ProtoContract]
    public class DataValueCollection
    {
        /// <summary>
        /// Contained data values.
        /// </summary>
        [ProtoMember(1)]
        public List<DataValue> DataValues { get; set; }
    }
}
