// Stand-in for UnityEngine.UI.GraphicRaycaster (Unity engine): finds the Graphics of its Canvas under a
// pointer. There is no pointer here; its enabled state is kept.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour
    {
    }
}
