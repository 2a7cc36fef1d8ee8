// Stand-in for UnityStandardAssets.CrossPlatformInput.CrossPlatformInputManager (Unity standard assets):
// input read through virtual axes and buttons. There is no input device here: an axis that code did not
// register rests at 0 and a button that code did not register is never pressed. Axes and buttons that
// code registers keep what code sets on them; a button is "down" in the frame its press was taken and
// "up" in the frame its release was taken.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        private static readonly Dictionary<string, VirtualAxis> axes = new Dictionary<string, VirtualAxis>();
        private static readonly Dictionary<string, VirtualButton> buttons = new Dictionary<string, VirtualButton>();

        public static bool AxisExists(string name) => axes.ContainsKey(name);
        public static bool ButtonExists(string name) => buttons.ContainsKey(name);

        public static void RegisterVirtualAxis(VirtualAxis axis)
        {
            if (axes.ContainsKey(axis.name))
                throw new ArgumentException("There is already a virtual axis named " + axis.name + " registered.");
            axes.Add(axis.name, axis);
        }

        public static void RegisterVirtualButton(VirtualButton button)
        {
            if (buttons.ContainsKey(button.name))
                throw new ArgumentException("There is already a virtual button named " + button.name + " registered.");
            buttons.Add(button.name, button);
        }

        public static void UnRegisterVirtualAxis(string name) => axes.Remove(name);
        public static void UnRegisterVirtualButton(string name) => buttons.Remove(name);

        public static float GetAxis(string name) => axes.TryGetValue(name, out VirtualAxis a) ? a.GetValue : Input.GetAxis(name);
        public static float GetAxisRaw(string name) => axes.TryGetValue(name, out VirtualAxis a) ? a.GetValueRaw : Input.GetAxisRaw(name);

        public static bool GetButton(string name) => buttons.TryGetValue(name, out VirtualButton b) && b.GetButton;
        public static bool GetButtonDown(string name) => buttons.TryGetValue(name, out VirtualButton b) && b.GetButtonDown;
        public static bool GetButtonUp(string name) => buttons.TryGetValue(name, out VirtualButton b) && b.GetButtonUp;

        public static void SetButtonDown(string name)
        {
            if (!buttons.ContainsKey(name)) RegisterVirtualButton(new VirtualButton(name));
            buttons[name].Pressed();
        }

        public static void SetButtonUp(string name)
        {
            if (!buttons.ContainsKey(name)) RegisterVirtualButton(new VirtualButton(name));
            buttons[name].Released();
        }

        public static void SetAxis(string name, float value)
        {
            if (!axes.ContainsKey(name)) RegisterVirtualAxis(new VirtualAxis(name));
            axes[name].Update(value);
        }

        public class VirtualAxis
        {
            private float value;

            public VirtualAxis(string name)
            {
                this.name = name;
            }

            public string name { get; private set; }
            public float GetValue => value;
            public float GetValueRaw => value;

            public void Update(float value) => this.value = value;
            public void Remove() => UnRegisterVirtualAxis(name);
        }

        public class VirtualButton
        {
            private int pressedFrame = -1;
            private int releasedFrame = -1;
            private bool pressed;

            public VirtualButton(string name)
            {
                this.name = name;
            }

            public string name { get; private set; }

            public bool GetButton => pressed;
            public bool GetButtonDown => pressedFrame == Time.frameCount;
            public bool GetButtonUp => releasedFrame == Time.frameCount;

            public void Pressed()
            {
                if (pressed) return;
                pressed = true;
                pressedFrame = Time.frameCount;
            }

            public void Released()
            {
                pressed = false;
                releasedFrame = Time.frameCount;
            }

            public void Remove() => UnRegisterVirtualButton(name);
        }
    }
}
