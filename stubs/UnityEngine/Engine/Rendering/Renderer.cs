// Stand-in for UnityEngine.Renderer (Unity engine): draws nothing here. Keeps its enabled state and its
// materials; material is the first of them (the engine would hand out a copy of it for this renderer alone).
namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] materialList = new Material[0];

        public bool enabled { get; set; } = true;

        /// <summary>A new array each time, as the engine's; setting it replaces the renderer's materials.</summary>
        public Material[] materials
        {
            get { return (Material[])materialList.Clone(); }
            set { materialList = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        public Material material
        {
            get { return materialList.Length > 0 ? materialList[0] : null; }
            set
            {
                if (materialList.Length == 0) materialList = new Material[1];
                materialList[0] = value;
            }
        }
    }
}
