// Stand-in for GameSparks.RT.RTPacket (GameSparks real-time SDK): one packet that arrived from a peer,
// its op code, sender and bytes as the peer sent them.
namespace GameSparks.RT
{
    public class RTPacket
    {
        public RTPacket(int opCode, int sender, byte[] data, int length)
        {
            OpCode = opCode;
            Sender = sender;
            Data = data;
            Length = length;
        }

        public int OpCode { get; }
        public int Sender { get; }
        public byte[] Data { get; }
        public int Length { get; }
    }
}
