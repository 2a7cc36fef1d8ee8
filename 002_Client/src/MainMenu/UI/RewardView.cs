/*
 * Presents a reward as a horizontal strip of cards, one per currency and one per item whose
 * quantity is not negative, then reveals the cards one by one. Init lays the cards out from a pool
 * and sets the strip's starting x. Show starts a half-second delay, after which Update makes the
 * view visible and runs a small state machine: it plays each card's show animation and slides the
 * strip left by one card step. After the last card it glides the strip back to x = 0 and enables
 * scrolling. Cards are reused across rewards through a pool that begins with the prefab's template
 * card.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Client.Lobby;
using Client.Game;
using Client.UI;
using GameClient.UI.MainMenu;

namespace Client.MainMenu.UI
{
    class RewardView : MenuView
    {
#region Fields

        RectTransform contentTransform;
	    ScrollRect scrollRect;
        GameObject continueButtonObj;
        ITextMeshProUGUIAdapter continueButtonLabel;

        RectTransform bgRectTransform;

        /// <summary>
        /// The pool's bottom entry is the template card. GetElement pops only while more than one
        /// entry remains, so the bottom entry is never handed out, and the top entry is cloned
        /// instead.
        /// </summary>
        Stack<RewardElement> rewardElementsPool = new Stack<RewardElement>();
        List<RewardElement> activeRewardElements = new List<RewardElement>();

        float elementWidth = -1.0f;
        const float maxWidth = 1850.0f;
        const float minWidth = 800.0f;
        const float spacing = 130;
        const float padding = 120.0f;

        const float showDelay = 0.5f;
        float timeToEnable;

        CanvasGroup canvasGroup;

        readonly float viewPortWidth;

        public System.Action onContinueButtonClick;
        public System.Action onBackClick;

#endregion

#region Reward show logic fields

        State state;
        const float contentMovementSpeed = 10f;
        const float contentMoveToCenterSpeed = 2f;
        /// <summary>
        /// Distance in units at which a slide counts as finished.
        /// </summary>
        const float moveAnimError = 2f;

        const float rewardsInterval = 1.0f;
        float lastRewardTime;

        int nextElementIdx;
        float nextElementPosX;

        float curContentMovementSpeed;
#endregion

        ButtonType type;

        public ButtonType GetButtonType()
        {
            return type;
        }

        public void SetButtonLabel(string text)
        {
            continueButtonLabel.Text = text;
        }

        public RewardView(Transform parent) : base(parent, "Prefabs/UI/MainMenu/RewardView")
        {
            bgRectTransform = (RectTransform)Transform.Find("ContentBg");
            contentTransform = (RectTransform)bgRectTransform.Find("ViewPort/Content");
            scrollRect = bgRectTransform.FindChildComponent<ScrollRect>("ViewPort");
            
            // read first element as a template to be cloned later
            rewardElementsPool.Push(new RewardElement(contentTransform.GetChild(0)));
            // Layout uses this template width as the step between cards.
            elementWidth = rewardElementsPool.Peek().transform.sizeDelta.x;

            RectTransform viewPortRectTransform = (RectTransform)contentTransform.parent.transform;
            viewPortWidth = viewPortRectTransform.rect.width;

            canvasGroup = Transform.GetComponent<CanvasGroup>();

            continueButtonObj = Transform.Find("ContinueButton").gameObject;
            continueButtonLabel = continueButtonObj.FindChildComponent<ITextMeshProUGUIAdapter>("Text");
            continueButtonObj.GetComponent<Button>().onClick.AddListener(() => 
            {
                onContinueButtonClick?.Invoke();
            });
        }

        public void Init(RewardInfo reward)
        {
            if(reward == null)
            {
                Debug.LogWarning("Reward == null!");
                return;
            }
            Clear();

            float totalContentWidth = 0.0f;
            int elementNum = 0;

            if(reward.currencies != null)
            {
                for(int i = 0; i < reward.currencies.Length; ++i)
                {
                    PlaceReward(reward.currencies[i], ref elementNum, ref totalContentWidth);
                }
            }

            if(reward.VGoods != null)
            {
                for(int i = 0; i < reward.VGoods.Length; ++i)
                {
                    // Items with a negative quantity get no card.
                    if(reward.VGoods[i].quantity >= 0) 
                    {
                        PlaceReward(reward.VGoods[i], ref elementNum, ref totalContentWidth);
                    }
                }
            }

            scrollRect.enabled = false;
            // The content width fits all cards, and the starting x is half the width beyond one
            // card. For example, two 300-wide cards with 130 spacing give a width of 730 and x =
            // 215.
            contentTransform.sizeDelta = new Vector2(totalContentWidth, contentTransform.sizeDelta.y);
            contentTransform.anchoredPosition = new Vector2((totalContentWidth - elementWidth) / 2, contentTransform.anchoredPosition.y);
        }

        void PlaceReward(RewardInfo.VirtualGood product, ref int elementNum, ref float totalContentWidth)
        {
            var rewardElement = GetElement();

            // additional spacing
            totalContentWidth += (elementWidth + spacing);
            float currentElementWidth = rewardElement.transform.rect.width;
            float halfRewardElementRectWidth = currentElementWidth * 0.5f;
            // Card centres start half a card in, then sit one card plus spacing apart. With width
            // 300 and spacing 130, cards land at 150, 580 and 1010, and the running width after
            // each card is 300, 730 and 1160.
            float rewardElementPosition = halfRewardElementRectWidth + (currentElementWidth + spacing) * elementNum++;

            // correcting elements pos
            totalContentWidth = rewardElementPosition + halfRewardElementRectWidth;

            rewardElement.Init(product.name, (int)product.quantity, rewardElementPosition);
        }

        /// <summary>
        /// Plays no show animation. It only arms the delay, and UpdateShowDelay makes the view
        /// visible once the delay has passed.
        /// </summary>
        public override void Show()
        {
            timeToEnable = Time.time + showDelay;
            enabled = true;  
        }

        public override void Hide()
        {
            base.Hide();
            // Stops any reveal in progress.
            state = State.Idle;
        }

        public void Update()
        {
            UpdateShowDelay();

            switch (state) 
            {
                case State.Idle: break;

                // Each pass shows one card, picks where the strip slides next, and then waits in
                // MoveReward.
                case State.ShowSlots:
                    activeRewardElements[nextElementIdx++].Show();
                    SetNextElementPos();
                    lastRewardTime = 0;
                    state = State.MoveReward;
                    break;

                case State.MoveReward:
                    lastRewardTime += Time.deltaTime;
                    // The slide waits at least one second after a card appears, and also until the
                    // view's own animation has finished.
                    if(lastRewardTime > rewardsInterval && !anim.isPlaying)
                    {
                        ProcessMoveSlots();
                    }
                    break;
            }
        }

        void UpdateShowDelay()
        {
            // Runs once per reveal. It exits while the view is hidden, before the delay ends, or
            // once the canvas already blocks raycasts, which this method itself turns on.
            if(!enabled || canvasGroup.blocksRaycasts || Time.time < timeToEnable)
            {
                return;
            }
            
            Transform.localScale = Vector3.one;
            canvasGroup.alpha = 1f;
            canvasGroup.blocksRaycasts = true;

            nextElementIdx = 0;
            // With no cards, the view simply appears and the state machine stays idle.
            if(activeRewardElements.Count == 0)
            {
                return;
            }
            state = State.ShowSlots;
        }

        void SetNextElementPos()
        {
            // nextElementIdx has already moved past the card just shown, so this checks whether
            // another card is still to come. If one is, the target is one step left of the current
            // x; for the strip above that is 215 - 300 - 130 = -215. After the last card, the
            // strip returns to 0 at a slower speed.
            if(nextElementIdx < activeRewardElements.Count)
            {
                var nextSlot = activeRewardElements[nextElementIdx - 1];

                nextElementPosX = contentTransform.anchoredPosition.x - elementWidth - spacing;
                curContentMovementSpeed = contentMovementSpeed;
            }
            else
            {
                curContentMovementSpeed = contentMoveToCenterSpeed;
                nextElementPosX = 0;
            }
        }

        void ProcessMoveSlots()
        {
            var curPos = contentTransform.anchoredPosition.x;
            // Each frame moves the strip a share of the remaining gap, in proportion to frame time
            // and speed, so the slide eases out. It counts as done once within moveAnimError.
            var newPos = Mathf.Lerp(curPos, nextElementPosX, Time.deltaTime * curContentMovementSpeed);
            contentTransform.anchoredPosition = new Vector2(newPos, contentTransform.anchoredPosition.y);

            if (Mathf.Abs(newPos - nextElementPosX) < moveAnimError)
            {
                if(nextElementIdx < activeRewardElements.Count)
                {
                    state = State.ShowSlots;
                }                
                else
                {
                    state = State.Idle;
                    scrollRect.enabled = true;
                }
                
            }
        }

        RewardElement GetElement()
        {
            // Cards returned to the pool are reused first. Otherwise the card on top of the pool
            // is cloned under the same parent.
            if(rewardElementsPool.Count > 1)
            {
                activeRewardElements.Add(rewardElementsPool.Pop());
            }
            else
            {
                var rewardInst = (RewardElement)rewardElementsPool.Peek().Clone();
                activeRewardElements.Add(rewardInst);
            }
            // Every card handed out is switched on here, and Clear switches them off again.
            activeRewardElements[activeRewardElements.Count - 1].Enabled = true;
            return activeRewardElements[activeRewardElements.Count - 1];
        }

        void Clear()
        {
            // Disabling also zeroes each card's alpha, so reused cards stay hidden until their
            // show animation runs.
            foreach(var item in activeRewardElements)
            {
                item.Enabled = false;
                rewardElementsPool.Push(item);
            }
            activeRewardElements.Clear();
        }
        
        class RewardElement : System.ICloneable
        {
            GameObject gameObject;

            public readonly RectTransform transform;

            ITextMeshProUGUIAdapter headerLabel;
            ITextMeshProUGUIAdapter descrLabel;
            ITextMeshProUGUIAdapter countLabel;
            Animation anim;
            CanvasGroup canvasGroup;
            DownloadableIcon vGoodImg;
            const string showAnimName = "ShowRewardSlot";
            const string rewardIconsPath = "UI/RewardIcons/";

            public bool Enabled 
            { 
                get { return gameObject.activeSelf; }
                set 
                {
                    gameObject.SetActive(value);
                    if (!value)
                    {
                        canvasGroup.alpha = 0;
                    }
                }
            }

            public RewardElement(Transform root)
            {
                gameObject = root.gameObject;
                headerLabel = root.FindChildComponent<ITextMeshProUGUIAdapter>("Mask/HeadText");
                descrLabel = root.FindChildComponent<ITextMeshProUGUIAdapter>("DescriptionText");
                countLabel = root.FindChildComponent<ITextMeshProUGUIAdapter>("CountText");
                vGoodImg = root.FindChildComponent<DownloadableIcon>("Mask/VGoodImgFill/Image");

                transform = (RectTransform)gameObject.transform;
                // Anchors on the left middle edge, so anchoredPosition.x is measured from the
                // content's left side.
                transform.anchorMax = transform.anchorMin = new Vector2(0.0f, 0.5f);

                anim = root.GetComponent<Animation>();
                canvasGroup = root.GetComponent<CanvasGroup>();

                var types = System.Enum.GetValues(typeof(CharacterType));
            }

            public void Show()
            {
                anim.Play(showAnimName);
            }

            public void Init( string rewardName, int rewardCount, float targetPosX) 
            {
                headerLabel.Text = LocalizationManager.GetLocalizedValue("vGoodName" + rewardName);
                descrLabel.Text = LocalizationManager.GetLocalizedValue("vGoodDescr" + rewardName);
                // A count below 2 shows no multiplier, and a count of 3 shows x3.
                countLabel.Text = rewardCount < 2 ? string.Empty : "x" + rewardCount.ToString();

                // The icon is fetched from a path built from the reward name.
                string imagePath = rewardIconsPath + rewardName;
                vGoodImg.DownloadIcon(imagePath);
                
                transform.anchoredPosition = new Vector2(targetPosX, transform.anchoredPosition.y);
            }

            public object Clone()
            {
                // Copies the card's object, puts the copy under the same parent while keeping its
                // local layout, and wraps it in a new element.
                var result = Object.Instantiate(gameObject);
                result.transform.SetParent(gameObject.transform.parent, false);
                return new RewardElement(result.transform);
            }
        }

        public enum ButtonType 
        {
            None = 0,
            NextChest,
            Continue,
            ToCustomize
        }

        enum State
        {
            Idle = 0,
            ShowSlots,
            MoveReward
        }
    }
}
