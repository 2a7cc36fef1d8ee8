/*
 * A reload indicator for one fixed weapon slot. When reloading starts on its slot it fades a
 * progress image in and shows an extra object; when reloading stops it fades the image out and
 * hides the object. The image's fill drains as progress rises.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.HUD.ReloadingIndicator
{
    public class SlotReloadingIndicator : IReloadingIndicatorImpl
    {
        Image progressImg;
        GameObject indicationObj;

        int targetSlot;
        bool enabled;

        public SlotReloadingIndicator(int targetSlot, Image progressImg, GameObject indicationObj)
        {
            this.progressImg = progressImg;
            this.indicationObj = indicationObj;
            SetTargetSlot(targetSlot);
            enabled = false;
            
            SetReloading(false, targetSlot);
        }

        public void SetTargetSlot(int slot)
        {
            targetSlot = slot;
        }

        public void SetReloading(bool val, int slot)
        {
            enabled = val;
            // Stopping always hides the indicator, whatever the slot. Starting shows it only when
            // slot equals targetSlot.
            if(val && (slot != targetSlot))
                return;    
            
            float alpha = val ? 1.0f : 0.0f;
            if(progressImg)
                progressImg.CrossFadeAlpha(alpha, 0.1f, false);

            if(indicationObj)
                indicationObj.gameObject.SetActive(val);
        }

        public void SetReloadingProgress(float val)
        {
            if(!enabled)
            {
                return;
            }

            if(progressImg)
                progressImg.fillAmount = 1f - Mathf.Clamp01(val);
        }

        public void Update()
        {
        }

   }
}
