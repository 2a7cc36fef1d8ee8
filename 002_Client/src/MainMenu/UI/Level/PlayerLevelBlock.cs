using System;
using Client.Lobby.CharLevel;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.Level
{
    /// <summary>
    /// The level block of the menu's head: the player's level and the progress toward the next
    /// one. Clicking it opens the levels map.
    /// </summary>
    public class PlayerLevelBlock : MonoBehaviour
    {
        private ITextMeshProUGUIAdapter levelLabel;
        private ITextMeshProUGUIAdapter expLabel;
        private Slider expSlider;

        public event Action OnClick;

        /// <summary>
        /// Experience counts in totals: the bar runs from this level's requirement to the next
        /// one's. Example: requirements 100 and 300 with 250 exp fill three quarters. At the last
        /// level the bar is full.
        /// </summary>
        public void Set(LevelsInfo levelsInfo, ProfileLevelInfo profileLevelInfo)
        {
            int level = profileLevelInfo.level;
            int experience = profileLevelInfo.experience;
            levelLabel.Text = level.ToString();

            if (level >= levelsInfo.MaxLevel)
            {
                expSlider.value = 1f;
                expLabel.Text = experience.ToString();
                return;
            }

            int from = levelsInfo.GetLevelInfo(level).expRequirement;
            int to = levelsInfo.GetLevelInfo(level + 1).expRequirement;
            expSlider.value = to <= from ? 1f : Mathf.Clamp01((experience - from) / (float)(to - from));
            expLabel.Text = string.Format("{0} / {1}", experience, to);
        }

        private void Awake()
        {
            levelLabel = transform.Find<ITextMeshProUGUIAdapter>("LevelText");
            expLabel = transform.Find<ITextMeshProUGUIAdapter>("ExpText");
            expSlider = transform.Find<Slider>("ExpSlider");
            expSlider.minValue = 0f;
            expSlider.maxValue = 1f;
            GetComponent<Button>().onClick.AddListener(() => OnClick?.Invoke());
        }
    }
}
