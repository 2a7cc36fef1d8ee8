using System;
using UnityEngine;

namespace Client.Game.Airdrop
{
    /// <summary>
    /// The falling airdrop box's collider: onEnter hears each object it hits.
    /// </summary>
    public class AirdropBehaviour : MonoBehaviour
    {
        internal Action<GameObject> onEnter;

        private void OnTriggerEnter(Collider other)
        {
            if (onEnter != null)
            {
                onEnter(other.gameObject);
            }
        }
    }
}
