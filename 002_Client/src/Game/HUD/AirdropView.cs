/*
 * Drives two airdrop HUD elements each frame. The first is a countdown timer that fades in while a
 * drop is in progress and fades out after it ends. The second is an edge marker that points from
 * the local avatar toward the nearest airdrop while that airdrop is off screen. The constructor
 * instantiates both prefabs under the HUD canvas and starts them hidden. Update reads airdrop,
 * avatar and camera state through hud.gameManager, then sets the marker's position, rotation, icon
 * and distance label.
 */
using System;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.HUD
{
    class AirdropView
    {
        private readonly HUDView hud;
        private readonly Transform transform;
        private readonly CanvasGroup airdropTimerCanvasGroup;
        private readonly ITextMeshProUGUIAdapter airdropTimerText;

        private readonly GameObject markerObject;
        private readonly GameObject markerImage1;
        private readonly GameObject markerImage2;
        private readonly RectTransform markerRectTransform;
        private readonly RectTransform markerImageRectTransform;

        private readonly Text distanceText;

        internal AirdropView(HUDView hud)
        {
            this.hud = hud;

            transform = UnityEngine.Object.Instantiate(Resources.Load<Transform>("Prefabs/UI/HUD/AirdropTimer"), hud.canvas.transform, false);
            airdropTimerCanvasGroup = transform.GetComponent<CanvasGroup>();
            airdropTimerText = transform.transform.Find<ITextMeshProUGUIAdapter>("Time");
            // The timer starts fully transparent, so the first drop fades it in from zero.
            airdropTimerCanvasGroup.alpha = 0f;

            markerObject = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/HUD/AirdropWorldMarker"), hud.canvas.transform, false);
            markerRectTransform = markerObject.GetComponent<RectTransform>();
            markerImageRectTransform = markerObject.transform.Find<RectTransform>("Image");
            distanceText = markerObject.transform.Find<Text>("Distance");
            markerImage1 = markerObject.transform.Find("Image1").gameObject;
            markerImage2 = markerObject.transform.Find("Image2").gameObject;
            markerObject.SetActive(false);
        }

        internal void Update()
        {
            if(hud.gameManager.AirdropManager.DropInProgress)
            {
                // Fades in at one alpha unit per second, so full opacity takes one second. The
                // time left is truncated to whole seconds: 125.7 becomes 125, shown as "2:05".
                airdropTimerCanvasGroup.alpha = Mathf.MoveTowards(airdropTimerCanvasGroup.alpha, 1f, Time.deltaTime);
                var time = TimeSpan.FromSeconds((int)hud.gameManager.AirdropManager.DropTimeLeft);
                airdropTimerText.Text = $"{time.Minutes:D}:{time.Seconds:D2}";
            }
            else
            {
                // Fades out at half the fade-in speed, taking two seconds from full to zero. While
                // any alpha remains, the text stays pinned at "0:00".
                float alphaAfter = Mathf.MoveTowards(airdropTimerCanvasGroup.alpha, 0f, Time.deltaTime * 0.5f);
                airdropTimerCanvasGroup.alpha = alphaAfter;
                if(alphaAfter > 0f)
                {
                    airdropTimerText.Text = "0:00";
                }
            }

            var localAvatar = hud.gameManager.AvatarManager.LocalAvatar;
            var nearestAirdrop = hud.gameManager.AirdropManager.NearestAirdrop;

            // The marker is hidden when there is no local avatar, no airdrop, or the airdrop is
            // already on screen.
            if (localAvatar == null || nearestAirdrop == null || nearestAirdrop.IsVisible)
            {
                markerObject.SetActive(false);
                return;
            }

            var deltaPos = nearestAirdrop.airdropBox.transform.position - localAvatar.character.transform.position;
            // Flattening y keeps both the direction and the distance label horizontal only.
            deltaPos.y = 0.0f;
            var dir = deltaPos.normalized;

            // Atan2(x, z) gives a heading measured from +z toward +x, so a direction of (1, 0, 0)
            // gives π/2. Negative results are wrapped into [0, 2π).
            float angle = Mathf.Atan2(dir.x, dir.z);
            if(angle < 0f)
            {
                angle += 2.0f * Mathf.PI;
            }

            // Subtracting the camera yaw makes the angle relative to the view, so 0 means straight
            // up on screen.
            angle -= hud.gameManager.CameraController.CameraRotationRad;

            markerImageRectTransform.localRotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, -angle * Mathf.Rad2Deg));
            // Places the marker on a circle of radius 400 around its anchor: angle 0 gives (0,
            // 400), the top, and π/2 gives (400, 0), the right. The image is rotated by -angle
            // degrees so it points the same way.
            markerRectTransform.anchoredPosition = new Vector2(Mathf.Sin(angle) * 400.0f, Mathf.Cos(angle) * 400.0f);
            markerObject.SetActive(true);

            // Exactly one of the two images is active: Image2 once the airdrop is Dropped, Image1
            // in every other state.
            markerImage1.SetActive(nearestAirdrop.CurrentState != Airdrop.Airdrop.State.Dropped);
            markerImage2.SetActive(nearestAirdrop.CurrentState == Airdrop.Airdrop.State.Dropped);

            // Shows the horizontal distance rounded down to whole units, so 37.9 shows "37".
            // Resetting the world rotation keeps the label upright.
            distanceText.text = ((int)Mathf.Floor(deltaPos.magnitude)).ToString();
            distanceText.rectTransform.rotation = Quaternion.identity;

            // Only reached while the marker is shown; it hides the whole timer while the local
            // avatar is in the Finishing state.
            transform.gameObject.SetActive(localAvatar.CurrentState != AvatarController.State.Finishing);
        }
    }
}
