namespace Client.Game
{
    public enum DamageType
    {
    }
}
