namespace Client.Game
{
    /// <summary>
    /// Kinds of damage by how much of the armour they pierce: each value is that share in
    /// percent (a bullet none of it, an explosion all of it).
    /// </summary>
    public enum DamageType
    {
        Bullet = 0,
        Explosion = 100
    }
}
