// Stand-in for UnityEngine.SceneManagement.Scene (Unity engine): names a scene; there are no scene files,
// so a scene is only its name and build index.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name, int buildIndex)
        {
            this.name = name;
            this.buildIndex = buildIndex;
        }

        public string name { get; }
        public int buildIndex { get; }
        public bool isLoaded => true;
        public bool IsValid() => name != null;

        public static bool operator ==(Scene a, Scene b) => a.name == b.name && a.buildIndex == b.buildIndex;
        public static bool operator !=(Scene a, Scene b) => !(a == b);
        public override bool Equals(object other) => other is Scene s && s == this;
        public override int GetHashCode() => (name ?? "").GetHashCode() ^ buildIndex;
    }
}
