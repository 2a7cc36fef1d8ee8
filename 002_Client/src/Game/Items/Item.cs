using UnityEngine;

namespace Client.Game.Items
{
    /// <summary>
    /// A loot item's object on the ground and its rarity ring; the ring shows the pickup progress.
    /// The rarity that the loot code hands it shows nowhere.
    /// </summary>
    public class Item : MonoBehaviour
    {
        [SerializeField] private Renderer[] particleRenderers = new Renderer[0];
        [SerializeField] private Material particleMaterial;

        /// <summary>
        /// Puts the ring's own material back on its renderers (stealth may have swapped it).
        /// </summary>
        public void ResetParticleMaterial()
        {
            if (particleMaterial == null)
            {
                return;
            }

            foreach (Renderer r in particleRenderers)
            {
                if (r != null)
                {
                    r.material = particleMaterial;
                }
            }
        }

        public void SetRarity(Rarity rarity)
        {
        }

        /// <summary>
        /// The pickup progress from 0 to 1, on the ring's material (its renderers' own copies, as the
        /// engine hands them out).
        /// </summary>
        public void SetProgress(float progress)
        {
            foreach (Renderer r in particleRenderers)
            {
                if (r != null)
                {
                    r.material.SetFloat("_Progress", progress);
                }
            }
        }
    }
}
