/*
 * Cross-fades full-screen images, one per BackType, and fades a black overlay toward a requested
 * opacity. Start places each configured image in its type's slot and shows only the start type.
 * SetType and SetBlackRectOpacity just record targets, and each Update moves the alphas a step
 * toward them.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI
{
    public class Background : MonoBehaviour
    {
        [SerializeField]
        private BackType startType;
        /// <summary>
        /// Init places each entry by its type field, not by its position in this array.
        /// </summary>
        [SerializeField]
        private BackSetting[] settings = new BackSetting[System.Enum.GetValues(typeof(BackType)).Length];
        [SerializeField]
        private Image blackRect;
        [SerializeField]
        private float changeSpeed = 1f;

        private Image[] backgrounds;
        private int currentType;
        private float blackRectOpacity;


        public void SetType(BackType type)
        {
            currentType = (int)type;
        }

        public void SetBlackRectOpacity(float opacity)
        {
            // The overlay is activated here because UpdateBlackRect turns it off at zero alpha;
            // the test uses the value before clamping.
            if (opacity != 0 && !blackRect.gameObject.activeSelf)
                blackRect.gameObject.SetActive(true);
            blackRectOpacity = Mathf.Clamp01(opacity);
        }


        private void Start()
        {
            Init();
        }

        private void Init()
        {
            backgrounds = new Image[System.Enum.GetValues(typeof(BackType)).Length];

            if (backgrounds.Length < settings.Length)
                throw new System.Exception("All background types must be assigned");

            int showIndex = (int)startType;
            for (int i = 0; i < settings.Length; i++)
            {
                int type = (int)settings[i].type;
                var image = settings[i].image;
                if (image == null)
                    throw new System.NullReferenceException("Image doesn't assigned");

                backgrounds[type] = image;
                float alpha = type == showIndex ? 1f : 0f;
                image.color = new Color32(255, 255, 255, (byte)(255 * alpha));
                backgrounds[type].gameObject.SetActive(type == showIndex);
            }
        }

        private void Update()
        {
            UpdateVisibility();
            UpdateBlackRect();
        }

        private void UpdateVisibility()
        {
            // Alpha is read back from Color32 as a multiple of 1/255, so once the current image
            // has been written as 255 this equals 1 and the fade stops.
            if (backgrounds[currentType].color.a == 1)
                return;


            float alphaOld = backgrounds[currentType].color.a;
            // The step is the Lerp increment toward 1, floored at one byte step so the fade never
            // stalls. Example: alpha 0.5 with deltaTime*changeSpeed 0.02 gives 0.51, a step of
            // 0.01.
            float diff = Mathf.Lerp(alphaOld, 1, Time.deltaTime * changeSpeed) - alphaOld;
            diff = Mathf.Max(diff, 1f / 255f);

            for (int i = 0; i < backgrounds.Length; i++)
            {
                Image image = backgrounds[i];
                float alpha = image.color.a;
                // The current image rises by the step and every other image falls by the same
                // amount; each is switched off at zero and back on above it.
                int sign = i == currentType ? 1 : -1;

                float newAlpha = Mathf.Clamp01(alpha + sign * diff);
                image.color = new Color32(255, 255, 255, (byte)Mathf.RoundToInt(255 * newAlpha));

                bool isOn = (newAlpha != 0);
                if (image.gameObject.activeSelf != isOn)
                    image.gameObject.SetActive(isOn);
            }
        }

        private void UpdateBlackRect()
        {
            if (blackRect.color.a == blackRectOpacity)
                return;

            float alpha = Mathf.Lerp(blackRect.color.a, blackRectOpacity, Time.deltaTime * changeSpeed);
            // MoveTowards limits the move to the remaining distance, so the 1/255 floor cannot
            // carry the alpha past the target.
            alpha = Mathf.MoveTowards(blackRect.color.a, blackRectOpacity, Mathf.Max(Mathf.Abs(alpha - blackRect.color.a), 1f / 255f));
            blackRect.color = new Color32(0, 0, 0, (byte)Mathf.RoundToInt(255 * alpha));
            // Storing alpha as a byte snaps values near zero to exactly zero, which lets the
            // fade end and the overlay be turned off.
            if (blackRect.color.a == 0)
                blackRect.gameObject.SetActive(false);
        }
    }
}
