/*
 * Shows a weekly tournament result: the player's place out of all participants and a scrollable
 * horizontal row of reward cards revealed from the middle outward. Init clears old cards, clones a
 * template card for each nonzero currency and virtual good, and registers each clone with
 * ShowAnimController in row order. Show fades in the light image and starts that controller, whose
 * timed reveal advances only while Update is called. Clicking the window's root Button raises
 * OnButtonClick.
 */
using System;
using System.Collections.Generic;
using Client.Lobby;
using Client.UI;
using GameClient.UI.MainMenu;
using UnityEngine;
using UnityEngine.UI;
namespace Client.MainMenu.UI
{
    public class WeeklyEventRewardWindow : MenuView
    {
        ITextMeshProUGUIAdapter positionLabel;
        ITextMeshProUGUIAdapter totalCountLabel;
        ITextMeshProUGUIAdapter buttonLabel;
        Image lightImage;
        RectTransform content;
        ScrollRect scrollRect;
        HorizontalLayout layout;
        const string rewardIconsPath = "UI/RewardIcons/";
        public WeeklyEventRewardWindow(Transform canvas) : base(canvas, "Prefabs/UI/MainMenu/WeeklyEventRewardWindow")
        {
            positionLabel = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("PositionText");
            totalCountLabel = positionLabel.GameObject.FindChildComponent<ITextMeshProUGUIAdapter>("TotalCountText");
            buttonLabel = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("ButtonImg/Text");
            lightImage = Transform.FindChildComponent<Image>("Light");
            content = Transform.FindChildComponent<RectTransform>("ContentBg/ViewPort/Content");
            // The first child of content is kept as a template: it is cloned for each reward and
            // Clear never destroys it.
            rewardElementPrefab = new RewardElement(content.GetChild(0));
            layout = content.GetComponent<HorizontalLayout>();
            scrollRect = Transform.FindChildComponent<ScrollRect>("ContentBg/ViewPort");
            ShowAnimName = "ShowMenuAlpha";
            Transform.GetComponent<Button>().onClick.AddListener(() =>
            {
                OnButtonClick?.Invoke();
            });
        }
        public event Action OnButtonClick;
        ShowAnimController showAnimator = new ShowAnimController();
        public float CardShowTime
        {
            get => showAnimator.CardShowTime;
            set => showAnimator.CardShowTime = value;
        }
        public float TimeBeforeStart
        {
            get => showAnimator.TimeBeforeStart;
            set => showAnimator.TimeBeforeStart = value;
        }
        public float TimeBetweenAnims
        {
            get => showAnimator.TimeBetweenAnims;
            set => showAnimator.TimeBetweenAnims = value;
        }
        public void Init(int place, int participantsCount, TournamentRewardInfo reward)
        {
            Clear();
            positionLabel.Text = place.ToString();
            totalCountLabel.Text = "/" + participantsCount.ToString();
            // Each label is resized to the width GetSize reports for its text, so the box width
            // follows the length of the number.
            positionLabel.RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, positionLabel.GetSize().x);
            totalCountLabel.RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, totalCountLabel.GetSize().x);
            // Null arrays and zero quantities are skipped; currencies are placed before virtual
            // goods, and this is also the row order the reveal uses.
            var PlaceRewards = new Action<RewardInfo.VirtualGood[]>(vGoods =>
            {
                if (vGoods == null)
                    return;
                foreach (var vGood in vGoods)
                {
                    if (vGood.quantity == 0)
                        continue;
                    PlaceReward(vGood);
                }
            });
            PlaceRewards(reward.reward.currencies);
            PlaceRewards(reward.reward.VGoods);
            // The row is rebuilt after all cards are added, then scrolled to its middle, where the
            // first revealed card sits.
            layout.Rebuild();
            buttonLabel.Text = LocalizationManager.GetLocalizedValue("goBack");
            scrollRect.horizontalNormalizedPosition = 0.5f;
        }
        public override void Show()
        {
            base.Show();
            // A zero-duration fade sets alpha to 0 at once, then it fades to 1 over
            // TimeBeforeStart, the same delay the first card waits.
            lightImage.CrossFadeAlpha(0, 0, false);
            lightImage.CrossFadeAlpha(1, TimeBeforeStart, false);
            showAnimator.PlayShowAnim();
        }
        public void Update()
        {
            showAnimator.Update();
        }
        void PlaceReward(RewardInfo.VirtualGood vGood)
        {
            var element = rewardElementPrefab.Clone();
            // Activated explicitly, so the card shows even if the template itself is inactive.
            element.transform.gameObject.SetActive(true);
            element.countLabel.Text = "x" + vGood.quantity.ToString();
            // Localization keys and the icon path are built from the good's name, e.g. a good
            // named Gold uses vGoodNameGold, vGoodDescrGold and UI/RewardIcons/Gold.
            element.nameLabel.Text = LocalizationManager.GetLocalizedValue("vGoodName" + vGood.name);
            element.descrLabel.Text = LocalizationManager.GetLocalizedValue("vGoodDescr" + vGood.name);
            element.image.DownloadIcon(rewardIconsPath + vGood.name);
            showAnimator.AddElement(element);
        }
        void Clear()
        {
            // Destroy is deferred to the end of the frame, so childCount and the indices stay
            // stable during this loop; deactivating first hides each card at once.
            for (int i = 0; i < content.childCount; ++i)
            {
                var child = content.GetChild(i);
                if (child == rewardElementPrefab.transform)
                    continue;
                child.gameObject.SetActive(false);
                UnityEngine.Object.Destroy(child.gameObject);
            }
            showAnimator.ClearElements();
        }
        class RewardElement
        {
            public RectTransform transform;
            public ITextMeshProUGUIAdapter countLabel;
            public ITextMeshProUGUIAdapter nameLabel;
            public ITextMeshProUGUIAdapter descrLabel;
            public DownloadableIcon image;
            Animation animation;
            public RewardElement(Transform transform)
            {
                this.transform = (RectTransform)transform;
                countLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("CountText");
                nameLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("NameText");
                descrLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("DescrText");
                image = transform.FindChildComponent<DownloadableIcon>("ImageFill/Image");
                animation = transform.GetComponent<Animation>();
                // A speed equal to the clip length makes the clip last one second until
                // PlayShowAnim sets its own speed.
                animation[animation.clip.name].speed = animation.clip.length;
            }
            public RewardElement Clone()
            {
                return new RewardElement(UnityEngine.Object.Instantiate(transform, transform.parent, false));
            }
            public void PlayShowAnim(float time)
            {
                // Speed is clip length over the wanted time, e.g. a 0.25 s clip shown over 0.5 s
                // plays at 0.5. A time of 0 uses the largest float, so the clip finishes at once
                // instead of dividing by zero.
                var speed = time == 0 ? float.MaxValue : animation.clip.length / time;
                animation[animation.clip.name].speed = speed;
                animation.Play();
            }
        }
        RewardElement rewardElementPrefab;
        class ShowAnimController
        {
            List<RewardElement> elements = new List<RewardElement>();
            int iteration;
            bool isPlaying;
            int mid;
            int reminderCorrection;
            float updatePlayingTime;
            public float CardShowTime { get; set; } = 0.5f;
            public float TimeBeforeStart { get; set; } = 0.41666666f;
            public float TimeBetweenAnims { get; set; } = 0.35f;
            public void AddElement(RewardElement element)
            {
                elements.Add(element);
            }
            public void ClearElements()
            {
                elements.Clear();
            }
            public void PlayShowAnim()
            {
                if (elements.Count == 0)
                    return;
                // mid is count/2 rounded down. For an even count reminderCorrection is 1 and
                // iteration starts at 1, so the first tick reveals the two middle cards together
                // instead of one centre card.
                mid = (int)((float)elements.Count * 0.5f);
                reminderCorrection = (elements.Count % 2) != 0 ? 0 : 1;
                iteration = reminderCorrection;
                isPlaying = true;
                updatePlayingTime = Time.time + TimeBeforeStart;
            }
            public void Update()
            {
                UpdatePlaying();
            }
            void UpdatePlaying()
            {
                // After the start delay, each tick reveals one card left of centre and, except on
                // the first tick for an odd count, its mirror on the right, then waits
                // TimeBetweenAnims. Five cards: 2, then 1 and 3, then 0 and 4. Four cards: 1 and
                // 2, then 0 and 3. Reaching index 0 ends the reveal.
                if (!isPlaying || Time.time < updatePlayingTime)
                    return;
                updatePlayingTime = Time.time + TimeBetweenAnims;
                var left = mid - iteration;
                elements[left].PlayShowAnim(CardShowTime);
                if (left == 0)
                    isPlaying = false;
                if (iteration != 0)
                    elements[mid + iteration - reminderCorrection].PlayShowAnim(CardShowTime);
                iteration++;
            }
        }
    }
}
