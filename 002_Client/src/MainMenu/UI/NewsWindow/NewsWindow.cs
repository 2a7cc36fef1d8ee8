using System;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.NewsWindow
{
    /// <summary>
    /// The news window: one page per theme, picked by its tab. A page counts as seen once it has
    /// been shown, and that is kept in PlayerPrefs across sessions.
    /// </summary>
    internal class NewsWindow : MenuView
    {
        private const string seenKeyPrefix = "NewsScreenSeen_";

        private readonly NewsScreenTheme[] themes = (NewsScreenTheme[])Enum.GetValues(typeof(NewsScreenTheme));
        private NewsScreenTheme currentTheme;

        public event Action<NewsScreenTheme> OnScreenLinkClick;
        public event Action<NewsScreenTheme> OnScreenOpened;

        public NewsWindow(Transform parent) : base(parent, "Prefabs/UI/MainMenu/NewsWindow")
        {
            foreach (NewsScreenTheme theme in themes)
            {
                NewsScreenTheme pageTheme = theme;
                Transform tab = Transform.Find("Tabs/" + pageTheme);
                if (tab)
                    tab.GetComponent<Button>().onClick.AddListener(() => SetScreen(pageTheme));
                Transform link = Transform.Find("Screens/" + pageTheme + "/LinkButton");
                if (link)
                    link.GetComponent<Button>().onClick.AddListener(() => OnScreenLinkClick?.Invoke(pageTheme));
            }
            UpdateMarkers();
        }

        /// <summary>
        /// Picks the page to show; if the window is open it is shown (and so seen) at once.
        /// </summary>
        public void SetScreen(NewsScreenTheme theme)
        {
            currentTheme = theme;
            if (IsVisible)
                OpenCurrentScreen();
        }

        public bool GetScreenSeen(NewsScreenTheme theme)
        {
            return PlayerPrefs.GetInt(seenKeyPrefix + theme, 0) != 0;
        }

        public bool GetHasUnseenScreen()
        {
            foreach (NewsScreenTheme theme in themes)
            {
                if (!GetScreenSeen(theme))
                    return true;
            }
            return false;
        }

        public override void Show()
        {
            if (IsVisible)
                return;

            base.Show();
            OpenCurrentScreen();
        }

        private void OpenCurrentScreen()
        {
            foreach (NewsScreenTheme theme in themes)
            {
                Transform page = Transform.Find("Screens/" + theme);
                if (page)
                    page.gameObject.SetActive(theme == currentTheme);
            }

            PlayerPrefs.SetInt(seenKeyPrefix + currentTheme, 1);
            PlayerPrefs.Save();
            UpdateMarkers();
            OnScreenOpened?.Invoke(currentTheme);
        }

        /// <summary>
        /// Each tab's marker shows while its page is unseen.
        /// </summary>
        private void UpdateMarkers()
        {
            foreach (NewsScreenTheme theme in themes)
            {
                Transform marker = Transform.Find("Tabs/" + theme + "/Marker");
                if (marker)
                    marker.gameObject.SetActive(!GetScreenSeen(theme));
            }
        }
    }
}
