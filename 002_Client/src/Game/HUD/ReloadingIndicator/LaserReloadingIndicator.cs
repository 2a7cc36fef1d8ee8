/*
 * A reload indicator that floats a fill-image prefab over the laser's target point. It is shown
 * while reloading, and its fill follows progress clamped to 0..1. Each Update repositions it
 * through an ObjectTrackerForUI bound to the given canvas and that canvas's camera.
 */
using UnityEngine;
using UnityEngine.UI;
using Client.UI;

namespace Client.Game.HUD.ReloadingIndicator
{
    class LaserReloadingIndicator : IReloadingIndicatorImpl
    {
        RectTransform rootTransform;
        Image progressImg;
        Laser laser;
        ObjectTrackerForUI tracker;
        bool isReloading;

        public LaserReloadingIndicator(Laser laser, Canvas canvas)
        {
            SetLaser(laser);

            rootTransform = Resources.Load<RectTransform>("Prefabs/UI/HUD/LaserReloadingIndicator");
            // The prefab is instantiated with no parent. Its placement comes from the tracker,
            // which is given this transform as its UI target.
            rootTransform = Object.Instantiate(rootTransform, null, false);
            progressImg = rootTransform.FindChildComponent<Image>("ProgressImg");

            tracker = new ObjectTrackerForUI(canvas, canvas.worldCamera);
            tracker.SetUITarget(rootTransform);

            // SetReloading compares with activeSelf, not isReloading, so the call below hides the
            // prefab only if it was instantiated active.
            isReloading = true;//force update to false
            SetReloading(false, -1);
        }

        public void SetLaser(Laser laser)
        {
            this.laser = laser;
        }

        public void SetReloading(bool isReloading, int slotNum)
        {
            // slotNum is ignored here. The call returns early when the object's active state
            // already matches, so repeated per-frame calls change nothing.
            if(isReloading == rootTransform.gameObject.activeSelf)
                return;

            this.isReloading = isReloading;
            rootTransform.gameObject.SetActive(isReloading);
        }

        public void SetReloadingProgress(float relativeProgress)
        {
            if(!isReloading)
                return;

            progressImg.fillAmount = Mathf.Clamp01(relativeProgress);
        }

        public void Update()
        {
            UpdatePosition();
        }

        void UpdatePosition()
        {
            // The position is tracked only while the indicator is visible and a laser is set.
            if(!isReloading || laser == null)
                return;

            tracker.SetTargetWorldPoint(laser.TargetPoint);
        }
    }
}
