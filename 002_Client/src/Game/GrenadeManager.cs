namespace Client.Game
{
    internal class GrenadeManager
    {
        internal class Trajectory
        {
        }
    }
}
