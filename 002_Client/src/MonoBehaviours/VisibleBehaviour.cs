using System;
using UnityEngine;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// Tells whether the renderer of its object is seen by a camera: the engine sends
    /// OnBecameVisible and OnBecameInvisible; setVisible hears each change.
    /// </summary>
    public class VisibleBehaviour : MonoBehaviour
    {
        internal Action<bool> setVisible;

        internal bool IsVisible { get; private set; }

        private void OnBecameVisible()
        {
            SetVisible(true);
        }

        private void OnBecameInvisible()
        {
            SetVisible(false);
        }

        private void SetVisible(bool visible)
        {
            IsVisible = visible;
            if (setVisible != null)
            {
                setVisible(visible);
            }
        }
    }
}
