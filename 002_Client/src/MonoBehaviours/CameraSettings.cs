using System;
using UnityEngine;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// Camera offsets of the menu's character views.
    /// </summary>
    [Serializable]
    public class CameraSettings
    {
        public Vector3 charCustomization;
        public Vector3 matchSearching;
    }
}
