/*
 * Three rank tiers, from Bronze at 0 to Gold at 2.
 */
namespace Client.Lobby
{
    public enum Rank
    {
        Bronze,
        Silver,
        Gold
    }
}
