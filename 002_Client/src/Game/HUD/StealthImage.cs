/*
 * Shows a stealth indicator attached under the player HP bar that fades in when the local avatar
 * can hide and fades out otherwise. Update must run each frame: it moves the group alpha, fills
 * the progress image with stealth points over the maximum, and swaps the visible and invisible
 * icons by stealth mode.
 */
using Client.MonoBehaviours;
using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.HUD
{
    class StealthImage
    {
        HUDView hud;

        readonly GameObject gameObject;
        readonly CanvasGroup canvasGroup;
        readonly GameObject visibleImageObj;
        readonly GameObject invisibleImageObj;
        readonly Image progressImage;

        internal StealthImage(HUDView hud)
        {
            this.hud = hud;

            var prefab = Resources.Load<GameObject>("Prefabs/UI/HUD/StealthImage");
            gameObject = Object.Instantiate(prefab, hud.playerHPProgressBar.transform, false);
            canvasGroup = gameObject.GetComponent<CanvasGroup>();
            visibleImageObj = gameObject.transform.Find("Visible").gameObject;
            invisibleImageObj = gameObject.transform.Find("Invisible").gameObject;
            progressImage = gameObject.transform.Find("Progress").GetComponent<Image>();
            // Places the indicator at a sibling index one past the HP bar's own index, which sets
            // its draw order among its siblings.
            gameObject.transform.SetSiblingIndex(hud.playerHPProgressBar.transform.GetSiblingIndex() + 1);
        }

        internal void Update()
        {
            var avatar = hud.gameManager.AvatarManager.LocalAvatar;
            // With no local avatar the indicator keeps its last alpha.
            if (avatar == null) return;

            float alpha;
            // Fades out when outside every stealth zone, moving faster than 0.3 per second
            // (squared speed above 0.09), or below 5 stealth points; at 1.5 per second a full fade
            // takes about 0.67 seconds.
            if (avatar.stealthAvatarZoneInvisibleIds.Count == 0 || avatar.Velocity.sqrMagnitude > 0.09f || avatar.StealthPoints < 5f)
            {
                alpha = canvasGroup.alpha;
                alpha -= Time.deltaTime * 1.5f;
                if (alpha < 0f)
                {
                    canvasGroup.alpha = 0f;
                    // Once fully transparent the frame ends early, skipping the fill and icon
                    // updates.
                    return;
                }
            }
            else
            {
                alpha = canvasGroup.alpha;
                // Fades in at 2 per second, reaching full opacity in half a second, and is clamped
                // at 1.
                alpha += Time.deltaTime * 2f;
                if (alpha > 1f)
                {
                    alpha = 1f;
                }
            }

            canvasGroup.alpha = alpha;
            progressImage.fillAmount = avatar.StealthPoints / Settings.Instance.stealthSettings.maxStealthPoints;
            visibleImageObj.SetActive(!avatar.InStealthMode);
            invisibleImageObj.SetActive(avatar.InStealthMode);
        }
    }
}
