/*
 * The two fire modes a weapon can use: automatic or semi-automatic.
 */
namespace Client.Game.Attributes
{
    public enum FireMode
    {
        Auto,
        Semi
    }
}
