using Client.MainMenu.UI.NewsWindow;
using UnityEngine;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// One item of the news feed; its object's name is the feed entry it shows. The flags tell
    /// when it applies; clickAction says what a click on it does.
    /// </summary>
    public class NewsItem : MonoBehaviour
    {
        public enum ClickAction
        {
            None,
            OpenVkGroup,
            PurchaseSilver,
            PurchaseGold,
            OpenNewsScreen,
            OpenSpecialOffer
        }

        public ClickAction clickAction;
        public NewsScreenTheme associationTheme;
        public bool bigGuyNotBought;
        public bool scoutNotBought;
        public bool specialOfferAvailable;

        /// <summary>
        /// Called by the item's button: hands the click to the feed that holds the item.
        /// </summary>
        public void OnClick()
        {
            var feed = GetComponentInParent<Newsfeed>();
            if (feed != null && feed.onClick != null)
                feed.onClick(this);
        }
    }
}
