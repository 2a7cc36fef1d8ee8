/*
 * Listener contract called with a SkillImage when a scroll element becomes active.
 */
using UnityEngine;

namespace Client.UI {
    public interface IScrollElementStateListenter {
        void OnElementActive(SkillImage image);
    }
}
