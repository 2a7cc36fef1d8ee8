/*
 * Wraps the main-menu button bar loaded from a prefab. For every ButtonTheme it looks up a child
 * named after the theme and keeps its Button, optional marker image and optional tooltip
 * animation. Callers attach click handlers and toggle markers by theme. The Shop button also
 * carries an advertisement badge, which Show sets from the last reward time in PlayerPrefs, and
 * the Characters button carries a special-offer badge whose countdown Update refreshes.
 */
using Client.UI;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Client.MainMenu.UI
{
    class ButtonsGroup : MenuView
    {
        readonly GameObject advertisementNotification;
        readonly GameObject specialOfferNotification;
        readonly ITextMeshProUGUIAdapter specialOfferText;
        /// <summary>
        /// Slots are filled by position in Enum.GetValues, while GetButton reads them by
        /// (int)theme, so the two agree only when the enum values are exactly 0, 1, 2 and so on.
        /// </summary>
        CustomButton[] buttons = new CustomButton[Enum.GetValues(typeof(ButtonTheme)).Length];
        class CustomButton
        {
            public Image markerImg;
            public Button button;
            public Animation developmentTooltip;
        }


        public ButtonsGroup(Transform parent) : base(parent, "Prefabs/UI/MainMenu/ButtonsGroup")
        {
            Array themes = Enum.GetValues(typeof(ButtonTheme));
            for (int i = 0; i < themes.Length; i++)
            {
                ButtonTheme type = (ButtonTheme)themes.GetValue(i);
                Transform buttonTransform = Transform.Find(type.ToString());
                if (buttonTransform)
                {
                    Transform tooltipObj = buttonTransform.Find("Tooltip");
                    Animation tooltip = null;
                    if (tooltipObj)
                        tooltip = tooltipObj.GetComponent<Animation>();

                    buttons[i] = new CustomButton()
                    {
                        button = buttonTransform.GetComponent<Button>(),
                        markerImg = buttonTransform.FindChildComponent<Image>("Marker"),
                        developmentTooltip = tooltip
                    };

                    if (tooltip)
                    {
                        // Clicking a button that has a tooltip starts the tooltip animation unless
                        // it is already running, so repeated clicks don't restart it.
                        buttons[i].button.onClick.AddListener(() =>
                        {
                            if (!tooltip.isPlaying)
                                tooltip.Play();
                        });
                    }

                    if (type == ButtonTheme.Shop)
                    {
                        advertisementNotification = buttonTransform.Find("AdvertisementNotification").gameObject;
                        advertisementNotification.SetActive(false);
                    }
                    else if(type == ButtonTheme.Characters)
                    {
                        specialOfferNotification = buttonTransform.Find("SpecialOfferNotification").gameObject;
                        specialOfferText = buttonTransform.Find("SpecialOfferNotification/Time").GetComponent<ITextMeshProUGUIAdapter>();
                        specialOfferNotification.SetActive(false);
                    }
                }
            }
        }

        public void AddSpecialOfferListener(UnityAction action)
        {
            // Requires the Characters button to exist, since only that branch of the constructor
            // assigns specialOfferNotification.
            specialOfferNotification.GetComponent<PointerDownButton>().onClick.AddListener(action);
        }

        public void RemoveSpecialOfferListener(UnityAction action)
        {
            specialOfferNotification.GetComponent<PointerDownButton>().onClick.RemoveListener(action);
        }

        public void AddListener(ButtonTheme theme, UnityAction action)
        {
            // Unknown is ignored rather than looked up; any other theme without a prefab child
            // makes GetButton throw.
            if (theme == ButtonTheme.Unknown)
                return;
            GetButton(theme).button.onClick.AddListener(action);
        }
        public void RemoveListener(ButtonTheme theme, UnityAction action)
        {
            if (theme == ButtonTheme.Unknown)
                return;
            GetButton(theme).button.onClick.RemoveListener(action);
        }

        public void SetMarker(ButtonTheme theme, bool active)
        {
            if (theme == ButtonTheme.Unknown)
                return;
            var button = GetButton(theme);
            if (button.markerImg)
                button.markerImg.gameObject.SetActive(active);
        }

        CustomButton GetButton(ButtonTheme theme)
        {
            int index = (int)theme;
            var custBtn = buttons[index];
            if (custBtn == null)
                throw new NotImplementedException("The button of type " + theme.ToString() + " is not assigned");

            return custBtn;
        }

        public override void Show()
        {
            base.Show();

            // The stored value is a DateTime in ToBinary form. The default "0" means no reward was
            // ever received, so the badge is shown at once.
            long lastReceive = long.Parse(PlayerPrefs.GetString(Shop.AdvertisementLastReceiveDateTimeKey, "0"));
            if (lastReceive == 0)
            {
                advertisementNotification.SetActive(true);
                return;
            }

            DateTime time = DateTime.FromBinary(lastReceive).Add(Shop.AdvertisementReceiveDelay);
            // Otherwise the badge appears once the reward delay has passed since the last receipt,
            // compared in UTC.
            advertisementNotification.SetActive(DateTime.UtcNow >= time);
        }

        public void Update(DateTime creationTime)
        {
            // The offer runs for seven days from creationTime. Example: created 6 days 2 hours 30
            // minutes ago leaves 0 days, 21 hours, 30 minutes; once seven days have passed, the
            // badge is hidden.
            TimeSpan dif = creationTime + TimeSpan.FromDays(7) - DateTime.Now;
            if (dif.TotalSeconds < 0)
            {
                specialOfferNotification.SetActive(false);
                return;
            }

            specialOfferNotification.SetActive(true);
            specialOfferText.Text = LocalizationManager.GetFormat("special_offer_timer_dhm", dif.Days, dif.Hours, dif.Minutes);
        }
    }
}
