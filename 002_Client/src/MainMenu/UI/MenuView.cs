/*
 * Base for menu screens: it loads a prefab from Resources, instantiates it under a parent, and
 * plays named show and hide animations that subclasses may rename. The enabled flag makes repeated
 * Show or Hide calls do nothing, and IsVisible exposes it.
 */
using Client.Lobby;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI
{
    public abstract class MenuView : Client.UI.IMenuView
    {
        protected Transform Transform
        {
            get;
            private set;
        }
        protected string ShowAnimName
        {
            get;
            set;
        } = "ShowMenuView";

        protected string HideAnimName
        {
            get;
            set;
        } = "HideMenuView";

        protected Animation anim;

        protected bool enabled = false;
        internal bool IsVisible => enabled;

        public MenuView(Transform parent, string prefabResourcePath)
        {
            this.Transform = Resources.Load<Transform>(prefabResourcePath);
            // Keeps the prefab name, since Instantiate would add a (Clone) suffix to the copy.
            string prevName = this.Transform.name;
            this.Transform = UnityEngine.Object.Instantiate(this.Transform, parent, false);
            this.Transform.name = prevName;
            anim = this.Transform.GetComponent<Animation>();
            CanvasGroup cg = this.Transform.GetComponent<CanvasGroup>();
            if(cg != null)
            {
                // A view with a CanvasGroup starts invisible until its show animation runs.
                cg.alpha = 0;
            }
        }

        public virtual void Hide()
        {
            if (!enabled)
                return;

            anim.Play(HideAnimName);
            enabled = false;
        }

        public virtual void Show()
        {
            if (enabled)
                return;

            anim.Play(ShowAnimName);
            enabled = true;
        }
    }
}
