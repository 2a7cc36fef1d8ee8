// Stand-in for UnityStandardAssets.CrossPlatformInput.CrossPlatformInputManager (Unity standard assets):
// input read through virtual axes and buttons. There is no input device here and no code registers a
// virtual axis or button: an axis reads as Input's (at rest, 0) and a button is never pressed.
using UnityEngine;

namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        public static float GetAxis(string name) => Input.GetAxis(name);

        public static bool GetButtonDown(string name) => false;
    }
}
