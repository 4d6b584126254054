/*
 * Protobuf contract for a data point with an id, a name and a direction. Undefined is 0, Input is
 * 1 and Output is 2, so a direction that is never set reads as Undefined.
 */
namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    using ProtoBuf;

    [ProtoContract]
    public class DataPoint
    {
        public enum DirectionType
        {
            Undefined = 0,
            Input,
            Output
        }

        [ProtoMember(1)]
        public int Id { get; set; }
        [ProtoMember(2)]
        public string Name { get; set; }
        [ProtoMember(3)]
        public DirectionType Direction { get; set; }
    }
}
