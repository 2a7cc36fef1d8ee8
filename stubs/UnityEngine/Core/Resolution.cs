// Stand-in for UnityEngine.Resolution (Unity engine): a screen size; here its width.
namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
    }
}
