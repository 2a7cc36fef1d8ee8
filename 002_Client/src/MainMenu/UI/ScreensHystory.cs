/*
 * Records which menu screens were left so that a back action can reopen the previous one. Each
 * screen that can be returned to registers an open command. SetCurScreen pushes the screen being
 * left, and SetPrevScreen pops back through the history and runs the stored command.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Client.MainMenu.UI
{
    public class ScreensHystory
    {
        /// <summary>
        /// Holds at most 15 entries: SaveScreen drops the oldest when the list is at its capacity,
        /// so the capacity never grows.
        /// </summary>
        private List<MenuScreen> screensHystory = new List<MenuScreen>(15);
        private Dictionary<MenuScreen, Action> openScreenCommands = new Dictionary<MenuScreen, Action>(Enum.GetValues(typeof(MenuScreen)).Length);
        private MenuScreen curScreen;

        public void AddTrackingScreen(MenuScreen screen, Action openScreenCommand)
        {
            openScreenCommands[screen] = openScreenCommand;
        }

        public void SetCurScreen(MenuScreen screen)
        {
            // Only tracked screens are stored, and re-selecting the current screen stores nothing.
            if (screen != curScreen && openScreenCommands.ContainsKey(curScreen))
                SaveScreen(curScreen);

            curScreen = screen;
        }

        public MenuScreen GetCurScreen()
        {
            return curScreen;
        }

        public void SetPrevScreen()
        {
            Action openPrevCommand = null;
            MenuScreen lastScreen = MenuScreen.Main;
            while (screensHystory.Count != 0 && openPrevCommand == null)
            {
                lastScreen = PopLastScreen();
                // Entries equal to the current screen are discarded, so going back never reopens
                // the screen already shown.
                if (lastScreen != curScreen)
                {
                    openPrevCommand = openScreenCommands[lastScreen];
                    break;
                }
            }
                

            if (openPrevCommand == null)
                return;

            // Set before running the command, so that if the command calls SetCurScreen with the
            // same screen, nothing is pushed.
            curScreen = lastScreen;
            openPrevCommand();
        }

        MenuScreen PopLastScreen()
        {
            var lastScreen = screensHystory[screensHystory.Count - 1];
            screensHystory.RemoveAt(screensHystory.Count - 1);
            return lastScreen;
        }

        void SaveScreen(MenuScreen screen)
        {
            if (screensHystory.Count == screensHystory.Capacity)
                screensHystory.RemoveAt(0);

            screensHystory.Add(screen);
        }
    }
}
