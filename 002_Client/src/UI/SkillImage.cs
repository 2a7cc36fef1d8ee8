using UnityEngine;

namespace Client.UI {
    /// <summary>
    /// A skill's picture in a scrolling list; IScrollElementStateListenter is told when it becomes
    /// the active element.
    /// </summary>
    public class SkillImage : MonoBehaviour {
    }
}
