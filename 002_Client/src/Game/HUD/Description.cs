/*
 * Fades a panel with a header and body text in after Show and out after Hide, and deactivates the
 * object once its alpha reaches zero.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.HUD
{
    class Description : MonoBehaviour
    {
        public float alphaChangeSpeed = 1f;

        CanvasGroup canvasGroup;
        Text header, text;
        bool show;

        void Start()
        {
            canvasGroup = GetComponent<CanvasGroup>();
            text = transform.Find("Text").GetComponent<Text>();
            header = transform.Find("Header/Text").GetComponent<Text>();
            canvasGroup.alpha = 0.0f;
            gameObject.SetActive(false);
        }

        void Update()
        {
            // Alpha moves by alphaChangeSpeed per second and is clamped to 0..1. With the default
            // of 1, a full fade takes one second.
            float delta = (show ? alphaChangeSpeed : -alphaChangeSpeed) * Time.deltaTime;
            var alpha = canvasGroup.alpha;
            alpha = Mathf.Clamp01(alpha + delta);
            canvasGroup.alpha = alpha;
            if (alpha == 0.0f)
            {
                gameObject.SetActive(false);
            }
        }

        public void Show(string header, string text)
        {
            // The object is activated first because Update does not run while it is inactive, so
            // the fade-in could not start otherwise.
            gameObject.SetActive(true);
            this.header.text = header;
            this.text.text = text;
            show = true;
        }

        public void Hide()
        {
            show = false;
        }
    }
}
