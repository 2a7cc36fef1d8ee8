/*
 * Window that holds the levels map. It passes reward clicks from LevelsMap on through
 * OnGetLevelRewardClick, gives the map its level data in Init, and on Show centres the map on one
 * level. Init must come before Show, because Show reads the profile and level data that Init
 * stores.
 */
using System;
using Client.Lobby;
using Client.Lobby.CharLevel;
using Client.UI;
using UnityEngine;

namespace Client.MainMenu.UI.Level
{
    class LevelsMapWindow : MenuView
    {
        public event Action<int> OnGetLevelRewardClick;

        public float ProfileLevelVersion
        {
            get { return profileLevelInfo.version; }
        }

        /// <summary>
        /// -1 selects the automatic choice in Show; any other value is passed on as it is, and
        /// LevelsMap clamps it.
        /// </summary>
        public int TargetLevel { get; set; } = -1;

        private LevelsMap levelsMap;
        private ProfileLevelInfo profileLevelInfo;
        private LevelsInfo levelsInfo;
        public LevelsMapWindow(Transform parent) : base(parent, "Prefabs/UI/MainMenu/LevelsMapWindow")
        {
            levelsMap = Transform.FindChildComponent<LevelsMap>("LevelsMap");
            levelsMap.OnGetRewardClick += (levelNum) =>
            {
                if (OnGetLevelRewardClick != null)
                {
                    OnGetLevelRewardClick(levelNum);
                }
            };

            ShowAnimName = "ShowMenuAlpha";
            HideAnimName = "HideMenuAlpha";
        }

        public void Init(LevelsInfo levelsInfo, ProfileLevelInfo profileLevelInfo, VirtualGoodsInfo vGoodsInfo)
        {
            this.profileLevelInfo = profileLevelInfo;
            this.levelsInfo = levelsInfo;
            levelsMap.SetLevelsInfo(levelsInfo, profileLevelInfo, vGoodsInfo);
            // Scrolling is turned off only when the profile is at level 2 and has at least one
            // unclaimed reward.
            levelsMap.SetScrollEnabled(profileLevelInfo.level != 2 || profileLevelInfo.availableLevelRewards == null || profileLevelInfo.availableLevelRewards.Length == 0);
        }

        public override void Show()
        {
            int targetLevel = TargetLevel;
            // The automatic choice is the lowest level with an available reward; otherwise it is
            // the next level, or the current level at the top. For example, rewards at 4 and 2
            // pick 2, and no rewards at level 7 picks 8.
            if (TargetLevel == -1)
            {
                var isMaxLevel = profileLevelInfo.level == levelsInfo.MaxLevel;
                targetLevel = int.MaxValue;
                if (profileLevelInfo.availableLevelRewards != null)
                {
                    foreach (var rewardLevel in profileLevelInfo.availableLevelRewards)
                    {
                        if (rewardLevel < targetLevel)
                        {
                            targetLevel = rewardLevel;
                        }
                    }
                }

                if (targetLevel == int.MaxValue)
                {
                    targetLevel = isMaxLevel ? profileLevelInfo.level : profileLevelInfo.level + 1;
                }
            }
            levelsMap.SetCentralElement(targetLevel);
            base.Show();
        }
    }
}
