namespace Client.Game
{
    /// <summary>
    /// Kinds of damage by how much of the armour they pierce: each value is that share in
    /// percent (an explosion all of it).
    /// </summary>
    public enum DamageType
    {
        Explosion = 100
    }
}
