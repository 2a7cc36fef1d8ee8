// Stand-in for UnityEngine.Texture (Unity engine): base of the texture assets; keeps its size.
namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }
}
