/*
 * Draws one level on the levels map: its number, experience requirement, progress bar, reward
 * icons and claim button. Each call to Set rebuilds all of these from level, profile and goods
 * data, so LevelsMap can reuse a card for another level just by calling Set again. SetScale drives
 * an animation that Start plays and freezes, so a card can be sized by its distance from the map
 * centre. Reward icons come from a list that grows from, and shrinks into, a pool of
 * LevelRewardObject instances. Button clicks are passed on through OnButtonClick, which Start
 * wires up.
 */
using System;
using System.Collections.Generic;
using Client.Lobby;
using Client.Lobby.CharLevel;
using static Client.Lobby.RewardInfo;
using Client.UI;
using GameClient.UI.MainMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.Level
{
    public class LevelCard : MonoBehaviour
    {
        /// <summary>
        /// Stays 0 until the first Set; LevelsMap relies on this to tell cards that have no level
        /// yet from cards already placed.
        /// </summary>
        public int LevelNum { get; private set; }
        public RectTransform RectTransform
        {
            get { return transform as RectTransform; }
        }
        /// <summary>
        /// Measured from objectSize rather than the card's own rect, so the two widths can differ;
        /// LevelsMap uses it when counting how many cards fit on screen.
        /// </summary>
        public float Width
        {
            get { return objectSize.rect.width; }
        }
        public event Action OnButtonClick;
        [SerializeField] private LevelObject levelObj;
        [SerializeField] private GameObject expLabelObj;
        [SerializeField] private GameObject levelLabelObj;
        [Space]
        [SerializeField] private Button button;
        private ITextMeshProUGUIAdapter buttonText;
        [SerializeField] private GameObject[] activeObjects;
        [SerializeField] private GameObject[] notActiveObjects;
        [SerializeField] private GameObject rewardAvailableObj;
        [Space]
        [SerializeField] private Slider progressSliderDefault;
        [SerializeField] private Slider progressSliderFirst;
        [SerializeField] private Slider progressSliderLast;
        [SerializeField] private Animation scaleAnim;
        [Space]
        [SerializeField] private HorizontalLayout rewardLayout;
        [SerializeField] private LevelRewardObject rewardObjectPrefab;
        [SerializeField] private RectTransform objectSize;
        [Space][SerializeField] private GameObject[] curExpLabelObjects;
        [SerializeField] private GameObject receivedObj;
        [SerializeField] private GameObject nextLevelRewardObj;

        private ITextMeshProUGUIAdapter expLabel;
        private ITextMeshProUGUIAdapter levelLabel;
        private ITextMeshProUGUIAdapter[] curExpLabels;

        /// <summary>
        /// Icons that are shown, in display order: currency rewards first, then virtual goods.
        /// </summary>
        private List<LevelRewardObject> rewardObjects = new List<LevelRewardObject>();
        /// <summary>
        /// Detached icons are kept hidden here for reuse instead of being destroyed.
        /// </summary>
        private Stack<LevelRewardObject> rewardObjectsPool = new Stack<LevelRewardObject>();
        private BlickAnimationPlayer blickAnimationPlayer;

        private void Awake()
        {
            // Expects a BlickAnimationPlayer among the children; the shine stays off until Set
            // finds a reward that can be claimed.
            blickAnimationPlayer = GetComponentInChildren<BlickAnimationPlayer> ();
            blickAnimationPlayer.enabled = false;
        }

        public void Set(LevelsInfo levelsInfo, ProfileLevelInfo profileLevelInfo, VirtualGoodsInfo vGoodsInfo, int targetLevel)
        {
            // A null expLabel means the adapter lookups have not run yet, so they run once, on the
            // first Set.
            if (expLabel == null) { FindLabels(); }

            LevelNum = targetLevel;
            LevelInfo levelInfo = levelsInfo.GetLevelInfo(targetLevel);
            // Lower end of this level's experience range: 0 for level 1, otherwise the previous
            // level's requirement. For example, target level 3, with level 2 needing 100, gives a
            // range from 100 up to level 3's requirement.
            int prevLevelExp = targetLevel == 1 ? 0 : levelsInfo.GetLevelInfo(targetLevel - 1).expRequirement;
            int nextLevelNum = targetLevel == levelsInfo.MaxLevel ? levelsInfo.MaxLevel : targetLevel + 1;
            LevelInfo nextLevelInfo = levelsInfo.GetLevelInfo(nextLevelNum);
            // A reached level and a claimable reward are checked separately, so a reached level
            // may already have had its reward taken.
            bool isAchievedLevel = profileLevelInfo.level >= targetLevel;
            bool isRewardAvailable = profileLevelInfo.IsRewardAvailable(targetLevel);
            bool isMaxLevel = targetLevel == levelsInfo.MaxLevel;

            // The badge on a map card always uses the BigGuy character icon.
            levelObj.Set(Game.CharacterType.BigGuy, levelInfo.level);
            expLabel.Text = levelInfo.expRequirement.ToString();
            levelLabel.Text = LocalizationManager.GetFormat("levelCardLevelNum", levelInfo.level.ToString());

            SetActive(isAchievedLevel);
            rewardAvailableObj.SetActive(isRewardAvailable);

            // Level 1 uses the first-level slider and the top level uses the last-level slider;
            // the default slider shows only when neither of those is active.
            progressSliderFirst.gameObject.SetActive(levelInfo.level <= 1);
            progressSliderLast.gameObject.SetActive(isMaxLevel);
            progressSliderDefault.gameObject.SetActive(!progressSliderFirst.gameObject.activeSelf && !progressSliderLast.gameObject.activeSelf);
            // The default and last sliders span prevLevelExp to this level's requirement, and
            // Unity's Slider clamps the value to that range. For example, a range of 100 to 250
            // with 175 experience fills half the bar, and experience above 250 fills it
            // completely. The first slider is always drawn full.
            progressSliderDefault.minValue = progressSliderLast.minValue = prevLevelExp;
            progressSliderDefault.maxValue = progressSliderLast.maxValue = levelInfo.expRequirement;
            progressSliderDefault.value = progressSliderLast.value = profileLevelInfo.experience;
            progressSliderFirst.value = 1f;

            // isAchievedLevel is passed as isTaken, so once the level is reached the ownership
            // checks for skins and parachutes are skipped.
            SetRewards(levelInfo.currenciesReward, levelInfo.vGoodsReward, vGoodsInfo, isAchievedLevel);

            // The button can be pressed only when a reward can be claimed. The claim text shows
            // both for claimable rewards and for levels not yet reached, and the shine runs only
            // for the first of these.
            button.interactable = isRewardAvailable;
            if (isRewardAvailable || profileLevelInfo.level < targetLevel)
            {
                buttonText.Text = LocalizationManager.GetLocalizedValue("getLevelReward");
                blickAnimationPlayer.enabled = isRewardAvailable;
            }
            else
            {
                buttonText.Text = LocalizationManager.GetLocalizedValue("levelRewardReceived");
                blickAnimationPlayer.enabled = false;
            }
            receivedObj.SetActive(isAchievedLevel && !isRewardAvailable);
            // Highlights the card just after the profile's level; for example, profile level 4
            // highlights card 5.
            nextLevelRewardObj.SetActive(targetLevel == profileLevelInfo.level + 1);
            
            // The current-experience label shows only on the card whose range holds the
            // experience: above prevLevelExp and at or below the requirement. With ranges 0–100
            // and 100–250, an experience of 100 shows the label on the first card only.
            for (int i = 0; i < curExpLabels.Length; ++i)
            {
                curExpLabels[i].Text = profileLevelInfo.experience.ToString();
                curExpLabels[i].GameObject.transform.parent.gameObject.SetActive(profileLevelInfo.experience <= levelInfo.expRequirement && profileLevelInfo.experience > prevLevelExp);
            }
        }

        public void SetScale(float scale)
        {
            // Moves the frozen scale animation to a frame: the input is clamped to 0..1 and used
            // as normalized time, so 0 gives the first frame and 1 the last.
            scaleAnim[scaleAnim.clip.name].normalizedTime = Mathf.Clamp01(scale);
        }

        private void FindLabels()
        {
            expLabel = expLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            levelLabel = levelLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            buttonText = button.GetComponentInChildren<ITextMeshProUGUIAdapter>();

            if (curExpLabelObjects != null)
            {
                // Builds one adapter for each configured label object, kept in the same order as
                // the objects.
                curExpLabels = new ITextMeshProUGUIAdapter[curExpLabelObjects.Length];
                for (int i = 0; i < curExpLabelObjects.Length; i++)
                {
                    curExpLabels[i] = curExpLabelObjects[i].GetComponent<ITextMeshProUGUIAdapter>();
                }
            }
        }

        private void OnDestroy()
        {
            // Removes the click listener that Start added.
            button.onClick.RemoveAllListeners();
        }

        private void Start()
        {
            // Playing the clip and then setting its speed to zero holds it in place, so only
            // SetScale moves its frame.
            scaleAnim.Play(scaleAnim.clip.name);
            scaleAnim[scaleAnim.clip.name].speed = 0f;

            button.onClick.AddListener(() =>
            {
                if (OnButtonClick != null)
                {
                    OnButtonClick();
                }

            });
            // buttonText is also assigned in FindLabels, so a Set call before Start still finds it.
            buttonText = button.GetComponentInChildren<ITextMeshProUGUIAdapter>();
        }

        private void SetActive(bool active)
        {
            if (activeObjects != null)
            {
                foreach (var item in activeObjects)
                {
                    item.SetActive(active);
                }
            }

            if (notActiveObjects != null)
            {
                foreach (var item in notActiveObjects)
                {
                    item.SetActive(!active);
                }
            }
        }

        private void SetRewards(VirtualGood[] currencyRewards, VirtualGood[] vGoodsReward, VirtualGoodsInfo vGoodsInfo, bool isTaken)
        {
            int rewardCount = currencyRewards.Length + vGoodsReward.Length;

            // Brings the icon list to the reward count, taking surplus icons off the end into the
            // pool. For example, going from 5 icons to 3 sends the last two to the pool.
            while (rewardObjects.Count < rewardCount)
            {
                rewardObjects.Add(GetLevelRewardObject());
            }

            while (rewardObjects.Count > rewardCount)
            {
                PlaceRewardIntoPool(rewardObjects[rewardObjects.Count - 1]);
                rewardObjects.RemoveAt(rewardObjects.Count - 1);
            }

            int obj = 0;
            for (int i = 0; i < currencyRewards.Length; ++i)
            {
                rewardObjects[obj].Set(currencyRewards[i].name, (int)currencyRewards[i].quantity, false);
                ++obj;
            }

            for (int i = 0; i < vGoodsReward.Length; ++i)
            {
                bool isBought = false;
                if (!isTaken)
                {
                    // Ownership is checked only for names ending in Parachute or Skin, and only
                    // while the level is not reached; an entry that is not initialized counts as
                    // not owned.
                    if (vGoodsReward[i].name.EndsWith("Parachute") || vGoodsReward[i].name.EndsWith("Skin"))
                    {
                        VirtualGoodInfo vGoodInfo = vGoodsInfo.GetVirtualGoodInfo(vGoodsReward[i].name);
                        isBought = vGoodInfo.initialized && vGoodInfo.possessionAmount > 0;
                    }
                }

                rewardObjects[obj].Set(vGoodsReward[i].name, (int)vGoodsReward[i].quantity, isBought);
                ++obj;
            }

            rewardLayout.Rebuild();
        }

        private LevelRewardObject GetLevelRewardObject()
        {
            LevelRewardObject instance = null;
            // A pooled icon is moved back under the layout and shown again; a new one is
            // instantiated only when the pool is empty.
            if (rewardObjectsPool.Count > 0)
            {
                instance = rewardObjectsPool.Pop();
                instance.transform.SetParent(rewardLayout.transform, false);
                instance.gameObject.SetActive(true);
            }
            else
            {
                instance = Instantiate(rewardObjectPrefab, rewardLayout.transform, false);
            }

            return instance;
        }

        private void PlaceRewardIntoPool(LevelRewardObject reward)
        {
            reward.gameObject.SetActive(false);
            // Moved to the layout's parent so the hidden icon is no longer one of the layout's
            // children.
            reward.transform.SetParent(rewardLayout.transform.parent);
            rewardObjectsPool.Push(reward);
        }
    }
}
