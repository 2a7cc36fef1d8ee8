/*
 * Drives a Newsfeed component in the main menu: it decides which news items are shown, maps each
 * click action to a main menu call, and polls for changes. Each Update reads the lobby's general
 * newsfeed and works out special offer eligibility, rebuilding the items only when the feed array
 * or the eligibility changes. Refresh rebuilds from the cached feed so the filter is applied again
 * without polling.
 */
namespace Client.MainMenu.UI
{
    using Client.MonoBehaviours;
    using Network;
    using System;

    internal class NewsManager : MenuView
    {
        private readonly MainMenuManager mainMenuManager;
        private readonly Newsfeed newsfeed;
        private string[] cachedNewsfeed;
        private bool specialOfferAvailable;

        internal NewsManager(MainMenuManager mainMenuManager) : base(mainMenuManager.canvasTransform, "Prefabs/UI/MainMenu/Newsfeed")
        {
            this.mainMenuManager = mainMenuManager;
            newsfeed = Transform.GetComponent<Newsfeed>();
            newsfeed.onFilterItem = OnFilter;
            newsfeed.onClick = OnClick;
        }

        /// <summary>
        /// News-screen items stay until their theme is marked seen, character items show only while
        /// that character is not bought, and anything else is hidden only if it needs a special
        /// offer that is not available.
        /// </summary>
        private bool OnFilter(NewsItem item)
        {
            if (item.clickAction == NewsItem.ClickAction.OpenNewsScreen)
                return !mainMenuManager.GetNewsScreenSeen(item.associationTheme);
            else if (item.bigGuyNotBought)
                return !mainMenuManager.lobbyNetwork.LocalProfile.charactersInfo.GetCharacterInfo(Game.CharacterType.BigGuy).isBought;
            else if (item.scoutNotBought)
                return !mainMenuManager.lobbyNetwork.LocalProfile.charactersInfo.GetCharacterInfo(Game.CharacterType.Scout).isBought;
            else
                return !item.specialOfferAvailable || specialOfferAvailable;
        }

        private void OnClick(NewsItem item)
        {
            switch (item.clickAction)
            {
                case NewsItem.ClickAction.OpenVkGroup:
                    VkApi.OpenGroup(Settings.VkAppGroup);
                    break;
                case NewsItem.ClickAction.PurchaseSilver:
                    mainMenuManager.ShowShop("Silver");
                    break;
                case NewsItem.ClickAction.PurchaseGold:
                    mainMenuManager.ShowShop("Gold");
                    break;
                case NewsItem.ClickAction.OpenNewsScreen:
                    mainMenuManager.OpenNewsScreen(item.associationTheme);
                    break;
                case NewsItem.ClickAction.OpenSpecialOffer:
                    mainMenuManager.ShowSpecialOfferWindow();
                    break;
            }
        }

        internal void Update()
        {
            string[] newsfeed = mainMenuManager.lobbyNetwork.GeneralNewsfeed;
            // The offer window is seven days from player creation, measured against local time.
            TimeSpan timeLeft = MainMenuManager.playerCreationTime + System.TimeSpan.FromDays(7) - DateTime.Now;
            // Eligibility also needs player level 3 or higher.
            bool specialOfferAvailable = timeLeft.TotalSeconds > 0 && mainMenuManager.lobbyNetwork.LocalProfile.levelInfo.level >= 3;
            // The countdown is pushed on every call, even when the items are not rebuilt.
            if (specialOfferAvailable)
                this.newsfeed.SetSpecialOfferTime(timeLeft);
            // Feeds are compared by array reference, so a new array with the same content still
            // triggers a rebuild; a null feed always returns early, even if eligibility changed.
            if (newsfeed == cachedNewsfeed && specialOfferAvailable == this.specialOfferAvailable || newsfeed == null)
                return;
            cachedNewsfeed = newsfeed;
            // Both cached values are updated only after a rebuild, so a change skipped because of
            // a null feed is picked up on a later call.
            this.specialOfferAvailable = specialOfferAvailable;
            this.newsfeed.SetItems(cachedNewsfeed, MainMenuManager.playerCreationTime);
        }

        internal void Refresh()
        {
            // Before any non-empty feed has been received there is nothing to rebuild.
            if (cachedNewsfeed == null || cachedNewsfeed.Length == 0)
                return;
            newsfeed.SetItems(cachedNewsfeed, MainMenuManager.playerCreationTime);
        }
    }
}
