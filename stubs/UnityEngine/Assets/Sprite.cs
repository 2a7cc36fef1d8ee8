// Stand-in for UnityEngine.Sprite (Unity engine): a 2D image asset that Image.sprite holds. No assets
// ship here (Resources.Load returns null), so sprites exist only where code or tests create them.
namespace UnityEngine
{
    public class Sprite : Object
    {
    }
}
