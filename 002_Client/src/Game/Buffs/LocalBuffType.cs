/*
 * Byte-sized local buff kinds. The trailing Count is 5, the number of members before it.
 */
namespace Client.Game.Buffs
{
    public enum LocalBuffType : byte
    {
        None,
        Withdraw,
        Coward,
        Ambush,
        Evolve,
        Count
    }
}
