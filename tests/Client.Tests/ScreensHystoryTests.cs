using System.Collections.Generic;
using Client.MainMenu;
using Client.MainMenu.UI;
using Xunit;

namespace Client.Tests
{
    public class ScreensHystoryTests
    {
        private readonly ScreensHystory hystory = new ScreensHystory();
        private readonly List<MenuScreen> opened = new List<MenuScreen>();

        /// <summary>Registers screens the way MainMenuManager does: each command opens its screen and sets it current.</summary>
        private void Track(params MenuScreen[] screens)
        {
            foreach (var screen in screens)
            {
                hystory.AddTrackingScreen(screen, () => { opened.Add(screen); hystory.SetCurScreen(screen); });
            }
        }

        [Fact]
        public void UntrackedScreensAndEntriesOfTheCurrentScreenAreSkipped()
        {
            Track(MenuScreen.Main, MenuScreen.Shop);
            hystory.SetCurScreen(MenuScreen.Main);
            hystory.SetCurScreen(MenuScreen.Reward);   // Main saved
            hystory.SetCurScreen(MenuScreen.Shop);     // Reward is untracked: not saved
            hystory.SetCurScreen(MenuScreen.Main);     // Shop saved
            hystory.SetCurScreen(MenuScreen.Shop);     // Main saved
            hystory.SetCurScreen(MenuScreen.Shop);     // same screen: nothing saved

            hystory.SetPrevScreen();                   // Main
            hystory.SetPrevScreen();                   // Shop
            hystory.SetPrevScreen();                   // Main, never Reward
            hystory.SetPrevScreen();                   // empty: stays

            Assert.Equal(new[] { MenuScreen.Main, MenuScreen.Shop, MenuScreen.Main }, opened);
        }

        [Fact]
        public void HistoryKeepsTheLastFifteenScreens()
        {
            Track(MenuScreen.Main, MenuScreen.Shop);
            hystory.SetCurScreen(MenuScreen.Shop);
            // With the first move, 18 screens are saved; the three oldest are dropped.
            for (int i = 0; i < 17; i++)
                hystory.SetCurScreen(i % 2 == 0 ? MenuScreen.Main : MenuScreen.Shop);

            for (int i = 0; i < 20; i++)
                hystory.SetPrevScreen();

            Assert.Equal(15, opened.Count);
        }
    }
}
