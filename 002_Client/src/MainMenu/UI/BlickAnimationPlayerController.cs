/*
 * Lazily created singleton that keeps the live BlickAnimationPlayer instances so their timers can
 * be reset together. The instance is dropped when the last player unregisters, and the next
 * Instance access builds a fresh one.
 */
using System;
using System.Collections.Generic;

namespace Client.MainMenu.UI
{
    /// <summary>
    /// Controls the non-independent mode of the BlickAnimationPlayer.
    /// </summary>
    class BlickAnimationPlayerController
    {
        static object lockObj = new object();
        static BlickAnimationPlayerController instance;
        List<BlickAnimationPlayer> players = new List<BlickAnimationPlayer>();


        BlickAnimationPlayerController()
        {

        }

        public static BlickAnimationPlayerController Instance
        {
            get
            {
                // Double-checked lock: the second null test inside the lock stops two threads that
                // both saw null from each creating an instance.
                if (instance == null)
                    lock (lockObj)
                        if (instance == null)
                            instance = new BlickAnimationPlayerController();

                return instance;
            }
        }

        public void AddPlayer(BlickAnimationPlayer player)
        {
            if (!players.Contains(player))
                players.Add(player);
        }
        public void RemovePlayer(BlickAnimationPlayer player)
        {
            players.Remove(player);
            if (players.Count == 0)
                instance = null;
        }

        /// <summary>
        /// Sets delays to base (when player is showing from the menu for example).
        /// </summary>
        public void ResetTimers()
        {
            foreach (var player in players)
                if (player != null)
                    player.Reset();
        }
    }
}
