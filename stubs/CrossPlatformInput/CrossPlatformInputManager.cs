// Stand-in for UnityStandardAssets.CrossPlatformInput.CrossPlatformInputManager (Unity standard assets):
// input read through virtual axes and buttons. No code registers a virtual axis: an axis reads as
// Input's (no device, at rest, 0). A virtual button is set by its ButtonHandler's press and release; it is
// down in the frame of its press (Time.frameCount).
using System.Collections.Generic;
using UnityEngine;

namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        private static readonly Dictionary<string, int> pressFrames = new Dictionary<string, int>();

        public static float GetAxis(string name) => Input.GetAxis(name);

        public static bool GetButtonDown(string name) => pressFrames.TryGetValue(name, out int frame) && frame == Time.frameCount;

        public static void SetButtonDown(string name)
        {
            if (!pressFrames.ContainsKey(name))
                pressFrames[name] = Time.frameCount;
        }

        public static void SetButtonUp(string name) => pressFrames.Remove(name);

        internal static void ResetState() => pressFrames.Clear();
    }
}
