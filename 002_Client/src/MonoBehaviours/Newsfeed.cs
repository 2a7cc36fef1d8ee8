using System;
using Client.UI;
using UnityEngine;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// The main menu's news feed: of its child items it shows those that the feed names and that
    /// pass onFilterItem.
    /// </summary>
    public class Newsfeed : MonoBehaviour
    {
        public Func<NewsItem, bool> onFilterItem;
        public Action<NewsItem> onClick;

        /// <summary>
        /// Shows the special offer's time left on the items that open the special offer (their
        /// "Time" text).
        /// </summary>
        public void SetSpecialOfferTime(TimeSpan timeLeft)
        {
            foreach (var item in GetComponentsInChildren<NewsItem>(true))
            {
                if (item.clickAction == NewsItem.ClickAction.OpenSpecialOffer)
                    item.transform.Find<ITextMeshProUGUIAdapter>("Time").Text = LocalizationManager.GetFormat("special_offer_timer_dhm", timeLeft.Days, timeLeft.Hours, timeLeft.Minutes);
            }
        }

        /// <summary>
        /// Shows the items whose names the feed lists (and that the filter lets through) and hides
        /// the others.
        /// </summary>
        public void SetItems(string[] newsfeed, DateTime playerCreationTime)
        {
            foreach (var item in GetComponentsInChildren<NewsItem>(true))
            {
                bool listed = newsfeed != null && Array.IndexOf(newsfeed, item.name) >= 0;
                item.gameObject.SetActive(listed && (onFilterItem == null || onFilterItem(item)));
            }
        }
    }
}
