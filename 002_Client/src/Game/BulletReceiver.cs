using System;
using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// An object of the scene that reacts to an avatar's bullets (a target, a switch); with
    /// autoShoot, the input aims and fires at it by itself and shows the shot progress at
    /// autoShotProgressBarLocalPosition.
    /// </summary>
    public class BulletReceiver : MonoBehaviour
    {
        public bool autoShoot;
        public Vector3 autoShotProgressBarLocalPosition;

        internal Action<AvatarController> OnAvatarBulletReceived;
    }
}
