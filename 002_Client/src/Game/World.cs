namespace Client.Game
{
    /// <summary>
    /// The playable area of a map on the ground plane: x from left to right, z from bottom to top.
    /// </summary>
    internal class World
    {
        public float left = -500f;
        public float right = 500f;
        public float bottom = -500f;
        public float top = 500f;
    }
}
