using System;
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
        /// Time left of the special offer; none of the feed's items shows it.
        /// </summary>
        public void SetSpecialOfferTime(TimeSpan timeLeft)
        {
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
