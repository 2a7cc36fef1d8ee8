/*
 * Popup that shows an object's name. The name may arrive before or after the Text child is bound:
 * SetObjName stores it and applies it only if the label exists, and BindGameObjects applies the
 * stored value once the label is found.
 */
using Client.UI;
using Client.UI.Popups;
using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.HUD
{
    internal class ObjNamePopup : PopupObject
    {
        private Text label;
        private string name;

        protected override Transform DownloadPrefab()
        {
            Transform prefab = Resources.Load<Transform>(ResourcesInfo.objNamePopupPrefabPath);

            // A missing prefab is only logged here; null is still returned to the base popup code.
            if (prefab == null)
            {
                Debug.LogWarning("Can not find prefab at path: " + ResourcesInfo.objNamePopupPrefabPath);
            }

            return prefab;
        }

        public void SetObjName(string name)
        {
            this.name = name;
            if (label != null)
            {
                ApplyName();
            }
        }

        protected override void BindGameObjects(Transform transform)
        {
            base.BindGameObjects(transform);

            label = transform.FindChildComponent<Text>("Text");
            ApplyName();
        }

        private void ApplyName()
        {
            label.text = name;
        }

    }
}
