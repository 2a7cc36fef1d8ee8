// Stand-in for UnityStandardAssets.CrossPlatformInput.ButtonHandler (Unity standard assets): the
// component of a HUD button whose press and release (its pointer events) set the virtual button of its
// name in CrossPlatformInputManager.
using UnityEngine;

namespace UnityStandardAssets.CrossPlatformInput
{
    public class ButtonHandler : MonoBehaviour
    {
        public string Name;

        public void SetDownState() => CrossPlatformInputManager.SetButtonDown(Name);

        public void SetUpState() => CrossPlatformInputManager.SetButtonUp(Name);
    }
}
