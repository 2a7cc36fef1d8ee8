// Stand-in for GameSparks.RT.GameSparksRT (GameSparks real-time SDK): the delivery intents a packet is
// sent with.
namespace GameSparks.RT
{
    public static class GameSparksRT
    {
        public enum DeliveryIntent
        {
            RELIABLE,
            UNRELIABLE,
            UNRELIABLE_SEQUENCED
        }
    }
}
