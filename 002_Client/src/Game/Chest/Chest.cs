/*
 * Wraps one spawned chest in the scene. The constructor drops the given position onto ground found
 * by a downward raycast, instantiates the prefab named after the rarity, and caches its progress
 * indicator and one material per mesh renderer. ChestManager then drives OpenProgress while the
 * player stands near it, calls Open to play the animation, and fades the cached materials using
 * the transparency and lastVisible fields.
 */
using System.Collections.Generic;
using Client.Game.Items;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game.Chest
{
    internal class Chest
    {
        private float openProgress;
        internal readonly int id;
        internal readonly GameObject chestBox;
        internal Rarity rarity;
        internal List<Material> materials = new List<Material>();
        internal bool lastVisible = true;
        internal float transparency = 1;
        internal bool isBad;
        internal VisibleBehaviour visibleBehaviour;
        private readonly GameObject progressObject;
        private readonly Material progressMaterial;
        private Animation animation;

        internal float OpenProgress
        {
            set
            {
                // The stored value is clamped to 0..1, and the indicator is hidden at exactly 0;
                // at exactly 1 the shader receives 0. For example, assigning 1.3 stores 1, keeps
                // the object active and writes 0 to _Progress.
                openProgress = value;
                if (openProgress > 1) openProgress = 1;
                if (openProgress < 0) openProgress = 0;
                progressObject.SetActive(openProgress != 0);
                progressMaterial.SetFloat("_Progress", openProgress == 1 ? 0 : openProgress);
            }
            get => openProgress;
        }

        internal Chest(int id, Rarity rarity, Vector3 position, Quaternion rotation, bool isBad = false)
        {
            this.id = id;
            this.rarity = rarity;
            this.isBad = isBad;

            // The ray starts 0.5 above the point and reaches 30 units down on the Default layer;
            // if nothing is hit, the given height is kept.
            if (Physics.Raycast(new Ray(position + new Vector3(0, 0.5f, 0), Vector3.down),
                out var hit, 30f, LayerMask.GetMask("Default")))
                position.y = hit.point.y;

            chestBox = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Chest/" + rarity), position, rotation);
            progressObject = chestBox.transform.Find("Progress").gameObject;
            progressMaterial = progressObject.GetComponent<MeshRenderer>().material;
            // Going through the property hides the freshly instantiated indicator.
            OpenProgress = 0;
            animation = chestBox.GetComponent<Animation>();
            visibleBehaviour = chestBox.GetComponentInChildren<VisibleBehaviour>();
            // Renderer.material returns a per-renderer instance, so later opacity changes affect
            // only this chest.
            foreach (var meshFilter in chestBox.GetComponentsInChildren<MeshFilter>())
            {
                materials.Add(meshFilter.GetComponent<MeshRenderer>().material);
            }
        }

        internal void Open()
        {
            animation.Play();
        }

        internal void Destroy()
        {
            Object.Destroy(chestBox);
        }
    }
}
