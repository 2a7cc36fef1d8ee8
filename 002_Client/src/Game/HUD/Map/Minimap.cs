using Client.Game.Zone;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.HUD.Map
{
    /// <summary>
    /// Corner map that keeps the local avatar in its middle: the map picture moves under the
    /// player marker, the current and next zone circles move and scale with it, and the marker
    /// turns with the avatar. Tapping it opens the full map.
    /// The map picture spans the playing field, the largest current zone seen (the first zone
    /// covers the whole field and zones only shrink).
    /// </summary>
    internal class Minimap
    {
        private readonly HUDView hud;
        private readonly GameObject root;
        private readonly RectTransform mapImage;
        private readonly RectTransform curZoneCircle;
        private readonly RectTransform nextZoneCircle;
        private readonly RectTransform playerMarker;

        private ZoneEntry field;

        internal ZoneInfo SafeZoneInfo { get; private set; }

        /// <summary>
        /// False until a zone has been received: before that nothing can be placed on a map.
        /// </summary>
        internal bool HasField
        {
            get { return field.radius > 0f; }
        }

        public Minimap(HUDView hud)
        {
            this.hud = hud;
            var prefab = Resources.Load<RectTransform>("Prefabs/UI/HUD/Minimap");
            var rootTransform = Object.Instantiate(prefab, hud.canvas.transform, false);
            root = rootTransform.gameObject;
            mapImage = rootTransform.FindChildComponent<RectTransform>("Mask/Map");
            curZoneCircle = mapImage.FindChildComponent<RectTransform>("CurZone");
            nextZoneCircle = mapImage.FindChildComponent<RectTransform>("NextZone");
            playerMarker = rootTransform.FindChildComponent<RectTransform>("Player");

            rootTransform.GetComponent<Button>().onClick.AddListener(() => hud.map.Show());
        }

        public void Enable()
        {
            root.SetActive(true);
        }

        public void Disable()
        {
            root.SetActive(false);
        }

        internal void SetSafeZoneInfo(ZoneInfo safeZoneInfo)
        {
            SafeZoneInfo = safeZoneInfo;
            if (safeZoneInfo.curZone.radius > field.radius)
                field = safeZoneInfo.curZone;
        }

        public void Update()
        {
            if (!root.activeSelf)
                return;

            var localAvatar = hud.gameManager.AvatarManager.LocalAvatar;
            if (localAvatar == null || !HasField)
                return;

            float width = mapImage.rect.width;
            Vector2 player = ToMapPoint(ToZonePoint(localAvatar.character.transform.position), width);
            mapImage.anchoredPosition = -player;
            PlaceCircle(curZoneCircle, SafeZoneInfo.curZone, width);
            PlaceCircle(nextZoneCircle, SafeZoneInfo.nextZone, width);
            playerMarker.localRotation = Quaternion.Euler(0f, 0f, -localAvatar.character.transform.eulerAngles.y);
        }

        /// <summary>
        /// A world position in the zone's plane: world x and z less the map offset.
        /// </summary>
        internal Vector2 ToZonePoint(Vector3 worldPosition)
        {
            Vector3 mapOffset = hud.gameManager.MapOffset;
            return new Vector2(worldPosition.x - mapOffset.x, worldPosition.z - mapOffset.z);
        }

        /// <summary>
        /// A zone point on a map picture of the given width, from the picture's middle. For example,
        /// on a field of radius 500 drawn 200 wide, a point 250 east of the field's centre is at 50.
        /// </summary>
        internal Vector2 ToMapPoint(Vector2 zonePoint, float mapWidth)
        {
            return (zonePoint - field.center) * (mapWidth / (2f * field.radius));
        }

        internal void PlaceCircle(RectTransform circle, ZoneEntry zone, float mapWidth)
        {
            float diameter = 2f * zone.radius * (mapWidth / (2f * field.radius));
            circle.anchoredPosition = ToMapPoint(zone.center, mapWidth);
            circle.sizeDelta = new Vector2(diameter, diameter);
        }
    }
}
