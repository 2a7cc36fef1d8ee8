/*
 * Shows direction markers around the local avatar for the noises in AudibilityManager.noises.
 * Noises fall into three groups by the high four bits of their type byte, and each group has its
 * own prefab and its own list of reusable markers. Each frame, every group's existing markers are
 * matched against the noise list, placed at the avatar, rotated to the noise angle and shaded. New
 * markers are instantiated when the noises in the list outnumber the group's markers.
 */
using System.Collections.Generic;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game.HUD
{
    class NoiseMarkerView
    {
        private const byte MarkerGroupCount = 3;
        private readonly GameManager gameManager;
        private readonly GameObject[] noiseMarkerPrefabs;
        private readonly List<Marker>[] markerGroups;
        internal NoiseMarkerView(GameManager gameManager)
        {
            this.gameManager = gameManager;

            noiseMarkerPrefabs = new GameObject[MarkerGroupCount];
            for (int i = 0; i < noiseMarkerPrefabs.Length; i++)
            {
                // One prefab per group, loaded from Group0 through Group2.
                noiseMarkerPrefabs[i] = Resources.Load<GameObject>("Prefabs/NoiseMarkers/Group" + i);
            }

            markerGroups = new List<Marker>[noiseMarkerPrefabs.Length];
            for (int i = 0; i < markerGroups.Length; i++)
            {
                markerGroups[i] = new List<Marker>();
            }
        }

        internal void Update()
        {
            for (byte groupIndex = 0; groupIndex < markerGroups.Length; groupIndex++)
            {
                UpdateMarkerGroup(groupIndex);
            }
        }

        private void UpdateMarkerGroup(byte index)
        {
            var markers = markerGroups[index];
            int markerIndex = 0;
            for (int noiseIndex = 0; noiseIndex < markers.Count; noiseIndex++)
            {
                if (noiseIndex >= gameManager.AudibilityManager.noises.Count)
                {
                    markers[markerIndex].root.SetActive(false);
                    markerIndex++;
                    continue;
                }

                var noise = gameManager.AudibilityManager.noises[noiseIndex];
                var marker = markers[markerIndex];

                // The group is the upper nibble of the type byte, so type 0x21 belongs to group 2.
                // For a noise of another group the marker is hidden and markerIndex is not
                // advanced, so the next matching noise reuses that marker.
                if (((byte)noise.type) >> 4 != index)
                {
                    marker.root.SetActive(false);
                    continue;
                }

                marker.root.SetActive(true);

                // Markers sit at the local avatar's character, so LocalAvatar and its character
                // must exist here. Each marker is rotated about y by the noise's angle in degrees.
                marker.root.transform.position = gameManager.AvatarManager.LocalAvatar.character.transform.position;
                marker.root.transform.rotation = Quaternion.Euler(0.0f, noise.angle, 0.0f);

                float attenuation = 1f - (Time.time - noise.endTime) / Settings.Instance.audibilitySettings.noiseMarkerHideTime;
                if (attenuation > 1.0f) attenuation = 1.0f;
                // The shader value comes from the arc length. InverseLerp maps
                // minArcLength..maxArcLength onto 0..1 with clamping: with min 10, max 30 and arc
                // 25 it gives 0.75, so the shader receives 0.25.
                attenuation = Mathf.InverseLerp(Settings.Instance.audibilitySettings.minArcLength,
                    Settings.Instance.audibilitySettings.maxArcLength, noise.arcLength);

                marker.material.SetFloat("_Attenuation", 1f - attenuation);

                markerIndex++;
            }

            // Markers left over after the last used one are hidden.
            for (; markerIndex < markers.Count; markerIndex++)
            {
                markers[markerIndex].root.SetActive(false);
            }

            // Each noise beyond the group's current marker count that belongs to this group gets a
            // new marker. The marker starts with _Attenuation 1 and is placed on the next frame's
            // pass. Renderer.material returns a per-renderer instance, so SetFloat affects only
            // this marker.
            for (int noiseIndex = markers.Count; noiseIndex < gameManager.AudibilityManager.noises.Count; noiseIndex++)
            {
                if (((byte)gameManager.AudibilityManager.noises[noiseIndex].type) >> 4 != index)
                {
                    continue;
                }

                var clone = Object.Instantiate(noiseMarkerPrefabs[index]);
                var material = clone.transform.GetChild(0).GetComponent<MeshRenderer>().material;
                material.SetFloat("_Attenuation", 1f);

                markers.Add(new Marker { root = clone, material = material });
                clone.SetActive(true);
            }
        }

        /// <summary>
        /// Pairs a marker instance with its own material instance so shading can be set per marker.
        /// </summary>
        struct Marker
        {
            internal GameObject root;
            internal Material material;
        }
    }
}
