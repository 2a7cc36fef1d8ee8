/*
 * The four character kinds, numbered 0 to 3 in declaration order.
 */
namespace Client.Game
{
    public enum CharacterType
    {
        BigGuy,
        SpecialForce,
        Scout,
        Bandit
    }
}
