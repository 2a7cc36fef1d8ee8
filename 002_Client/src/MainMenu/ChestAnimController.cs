using System;
using UnityEngine;

namespace Client.MainMenu
{
    /// <summary>
    /// The 3D chest of the menu scene. Show, Open and Hide play their animation and call back when
    /// it has run its length; Hide leaves the chest inactive.
    /// </summary>
    public class ChestAnimController : MonoBehaviour
    {
        [SerializeField]
        private float showDuration = 1f;
        [SerializeField]
        private float openDuration = 1.5f;
        [SerializeField]
        private float hideDuration = 0.5f;

        private Animation anim;
        private Action pendingCallback;
        private float timeLeft;
        private bool hiding;

        public bool IsVisible { get; private set; }

        public void Show(Action onShown)
        {
            IsVisible = true;
            hiding = false;
            gameObject.SetActive(true);
            Play("Show", showDuration, onShown);
        }

        public void Open(Action onOpened)
        {
            Play("Open", openDuration, onOpened);
        }

        public void Hide(Action onHidden)
        {
            IsVisible = false;
            hiding = true;
            Play("Hide", hideDuration, onHidden);
        }

        private void Awake()
        {
            anim = GetComponent<Animation>();
        }

        private void Play(string animName, float duration, Action callback)
        {
            if (anim != null)
                anim.Play(animName);
            pendingCallback = callback;
            timeLeft = duration;
        }

        private void Update()
        {
            if (timeLeft <= 0f)
                return;

            timeLeft -= Time.deltaTime;
            if (timeLeft > 0f)
                return;

            if (hiding)
            {
                hiding = false;
                gameObject.SetActive(false);
            }
            // Cleared first: the callback may start the next animation.
            Action callback = pendingCallback;
            pendingCallback = null;
            callback?.Invoke();
        }
    }
}
