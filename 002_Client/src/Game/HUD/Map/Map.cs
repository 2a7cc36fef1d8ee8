/*
 * Builds the map from a prefab under the HUD canvas and keeps it hidden until Show. While it is
 * shown, Update redraws the zone circles and the avatar marker each frame. It does this through
 * the minimap's conversions, given this picture's width, so both maps share the field's centre and
 * scale and differ only in size. Nothing is placed until the minimap has received a zone.
 */
using System;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Client.Game.HUD.Map
{
    /// <summary>
    /// Full-screen map, opened from the minimap and closed by a tap: the whole playing field with
    /// the current and next zone circles and the local avatar's marker, placed as on the minimap.
    /// </summary>
    internal class Map
    {
        private readonly HUDView hud;
        private readonly GameObject root;
        private readonly RectTransform mapImage;
        private readonly RectTransform curZoneCircle;
        private readonly RectTransform nextZoneCircle;
        private readonly RectTransform playerMarker;

        /// <summary>
        /// Raised each time the map opens.
        /// </summary>
        public event Action OnEnabled;

        public bool Enabled
        {
            get { return root.activeSelf; }
        }

        public Map(HUDView hud)
        {
            this.hud = hud;
            var prefab = Resources.Load<RectTransform>("Prefabs/UI/HUD/Map");
            var rootTransform = Object.Instantiate(prefab, hud.canvas.transform, false);
            root = rootTransform.gameObject;
            mapImage = rootTransform.FindChildComponent<RectTransform>("Map");
            curZoneCircle = mapImage.FindChildComponent<RectTransform>("CurZone");
            nextZoneCircle = mapImage.FindChildComponent<RectTransform>("NextZone");
            playerMarker = mapImage.FindChildComponent<RectTransform>("Player");

            // The root's own Button hides the map, so a tap anywhere on it closes it.
            rootTransform.GetComponent<Button>().onClick.AddListener(Hide);
            root.SetActive(false);
        }

        internal void Show()
        {
            // Showing an open map returns here, so OnEnabled is raised only when the map really
            // opens.
            if (Enabled)
                return;

            root.SetActive(true);
            if (OnEnabled != null)
                OnEnabled();
        }

        internal void Hide()
        {
            root.SetActive(false);
        }

        public void Update()
        {
            if (!Enabled)
                return;

            var minimap = hud.minimap;
            if (!minimap.HasField)
                return;

            float width = mapImage.rect.width;
            minimap.PlaceCircle(curZoneCircle, minimap.SafeZoneInfo.curZone, width);
            minimap.PlaceCircle(nextZoneCircle, minimap.SafeZoneInfo.nextZone, width);

            var localAvatar = hud.gameManager.AvatarManager.LocalAvatar;
            // With no local avatar the marker is hidden, but the circles are still placed.
            playerMarker.gameObject.SetActive(localAvatar != null);
            if (localAvatar == null)
                return;

            // Here the picture stays put and the marker moves. For example, with a field of radius
            // 400 drawn 800 wide the scale is 1, so an avatar 100 north of the field's centre sits
            // at (0, 100).
            playerMarker.anchoredPosition = minimap.ToMapPoint(minimap.ToZonePoint(localAvatar.character.transform.position), width);
            // The yaw is negated because a positive UI z rotation turns counterclockwise, while a
            // positive world y rotation turns clockwise seen from above.
            playerMarker.localRotation = Quaternion.Euler(0f, 0f, -localAvatar.character.transform.eulerAngles.y);
        }
    }
}
