namespace Client.Game
{
    internal class CameraController
    {
    }
}
