/*
 * Shows level-up announcements one at a time from a queue, each as a pair of badges for the old
 * and new level. Callers fill the queue with AddLevelIntoQueue and then call Show. A continue
 * press hides the window, and once the hide animation ends, Update shows the next queued level, so
 * Update must run every frame. When the queue is empty, the continue press raises OnLevelsApproved
 * instead of hiding, and closing the window is left to the listener.
 */
using System;
using System.Collections.Generic;
using Client.Game;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.Level
{
    class LevelUpWindow : MenuView
    {
        private Queue<LevelUpInfo> levelsQueue = new Queue<LevelUpInfo>();
        
        private LevelObject levelObjectLeft;
        private LevelObject levelObjectRight;
        private Button continueButton;
        
        private bool hideAnimationPlaying;

        public event Action OnLevelsApproved;

        public LevelUpWindow(Transform parent) : base(parent, "Prefabs/UI/MainMenu/LevelUpWindow")
        {
            FindObjects();

            ShowAnimName = "LevelUpWindowShow";
            HideAnimName = "HideMenuAlpha";
        }

        public void AddLevelIntoQueue(CharacterType characterType, int level)
        {
            levelsQueue.Enqueue(new LevelUpInfo
            {
                characterType = characterType,
                level = level
            });
        }

        public override void Show()
        {
            // Show does nothing while the window is visible, so no level is taken from the queue
            // while another is on screen.
            if (IsVisible) { return; }

            if (levelsQueue.Count == 0)
            {
                Debug.LogWarning("Levels queue isn't set. UseAddLevelIntoQueue before show");
                return;
            }

            var levelUpInfo = levelsQueue.Dequeue();
            // A queued level of 5 shows 4 on the left and 5 on the right.
            levelObjectLeft.Set(levelUpInfo.characterType, levelUpInfo.level - 1);
            levelObjectRight.Set(levelUpInfo.characterType, levelUpInfo.level);

            base.Show();
        }

        public override void Hide()
        {
            // Marks the hide as started so UpdateHideAnimation can tell when it finishes.
            hideAnimationPlaying = true;
            base.Hide();
        }

        public void Update()
        {
            UpdateHideAnimation();
        }

        public void PressContinueButton()
        {
            if (!IsVisible) { return; }
            // Goes through the button's listener, so outside callers get the same behaviour as a
            // click.
            continueButton.onClick.Invoke();
        }
        
        private void UpdateHideAnimation()
        {
            // Does nothing unless levels are waiting and a hide was started; when the hide
            // animation stops, the next level is shown.
            if (levelsQueue.Count == 0 || !hideAnimationPlaying) { return;}
            hideAnimationPlaying = anim.IsPlaying(HideAnimName);
            if (!hideAnimationPlaying)
            {
                Show();
            }
        }

        private void FindObjects()
        {
            levelObjectLeft = Transform.FindChildComponent<LevelObject>("LevelObjectLeft");
            levelObjectRight = Transform.FindChildComponent<LevelObject>("LevelObjectRight");
            // The window's root object is itself the continue button.
            continueButton = Transform.GetComponent<Button>();
            continueButton.onClick.AddListener(() =>
            {
                // A click during the show animation only jumps it to its end; a later click either
                // approves everything or hides the window so the next level can follow.
                if (anim.IsPlaying(ShowAnimName))
                {
                    anim[ShowAnimName].normalizedTime = 1;
                }
                else if (levelsQueue.Count == 0)
                {
                    if (OnLevelsApproved != null)
                    {
                        OnLevelsApproved();
                    }
                }
                else
                {
                    Hide();
                }
            });
        }

        private struct LevelUpInfo
        {
            public int level;
            public CharacterType characterType;
        }

    }
}
