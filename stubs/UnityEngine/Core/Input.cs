// Stand-in for UnityEngine.Input (Unity engine): there is no input device here, so nothing is ever
// pressed, no finger touches and the axes rest at 0.
using System;

namespace UnityEngine
{
    public static class Input
    {
        public static bool GetKey(KeyCode key) => false;
        public static bool GetKeyDown(KeyCode key) => false;
        public static bool GetMouseButton(int button) => false;
        public static float GetAxis(string axisName) => 0f;
        public static Vector3 mousePosition => Vector3.zero;
        public static int touchCount => 0;

        public static Touch GetTouch(int index)
        {
            throw new ArgumentException("Index out of bounds.");
        }
    }
}
