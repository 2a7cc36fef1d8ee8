/*
 * One pickup notification line. SetItem fills in the localized item name with its quantity, a
 * background coloured by rarity and an icon downloaded by name. Show plays the spawn animation.
 * PickUpIndicator reads IsPlaying to decide when this object can go back to the pool.
 */
using GameClient.UI.MainMenu;
using Client.Game.Items;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.HUD
{

    public class PickUpMessageObject : MonoBehaviour
    {
        [SerializeField]
        private GameObject labelObj;
        [SerializeField]
        private DownloadableIcon icon;
        [SerializeField]
        private Image iconBg;

        [SerializeField]
        private Animation spawnAnim;

        ITextMeshProUGUIAdapter label;

        public bool IsPlaying => spawnAnim.isPlaying;

        const string iconsPath = "UI/PickupIcons/";

        void InitLabel()
        {
            label = labelObj.GetComponent<ITextMeshProUGUIAdapter>();
        }

        public PickUpMessageObject SetItem(MessageParams msgParams)
        {
            // The label adapter is fetched lazily on the first SetItem call and reused afterwards.
            if(label == null)
            {
                InitLabel();
            }

            // text
            label.Text = string.Format("{0} ({1})", LocalizationManager.GetLocalizedValue("lootItemName" + msgParams.name), msgParams.quantity);
            // Resizes the label's width to fit the measured text.
            label.RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, label.GetSize().x);

            // iconBg
            iconBg.color = RarityColor.Get(msgParams.rarity);

            // icon
            string iconName = msgParams.name;

            // Every name containing "Armor" shares the single "Armor" icon. The icon is then
            // tinted black.
            if (iconName.Contains("Armor"))
                iconName = "Armor";

            icon.DownloadIcon(iconsPath  + iconName);
            icon.Color = Color.black;

            return this;
        }

        public void Show()
        {
            spawnAnim.Play();
        }

        public struct MessageParams
        {
            public string name;
            public Rarity rarity;
            public int quantity;
        }
    }
}
