/*
 * Shows four chest slots from a loot box prefab, each driven by a nested ChestView bound to the
 * prefab root's child with the same index. Init copies slot data from an array of ChestSlotInfo
 * into the slots. Update collects frame time and refreshes every active slot's countdown about
 * once per second instead of every frame. A click on a slot's Button goes through that slot's
 * OnClick delegate to OnSlotClick, carrying the slot index.
 */
namespace Client.MainMenu.UI
{
    using System;
    using Client.Lobby;
    using Client.UI;
    using GameClient.UI.MainMenu;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    internal class ChestsView : MenuView
    {
        private const int slotsCount = 4;
        private const float timersInterval = 1f;
        private float lastTimerUpdated;

        public event Action<int> OnSlotClick;

        /// <summary>
        /// Slot i is built from child i of the prefab root, so the prefab must have at least
        /// slotsCount children in slot order.
        /// </summary>
        private ChestView[] lootBoxes = new ChestView[slotsCount];

        public ChestsView(Transform parent) : base(parent, "Prefabs/UI/MainMenu/LootBox")
        {
            for (int i = 0; i < slotsCount; i++)
            {
                // A fresh copy per iteration gives each lambda its own index; capturing the loop
                // variable itself would make every slot report 4.
                int index = i;
                var lootBox = new ChestView(Transform.GetChild(i).transform);
                lootBox.OnClick = () => OnSlotClicked(index);
                lootBoxes[i] = lootBox;
            }
        }

        public void Init(ChestSlotInfo[] slotsInfo)
        {
            if (slotsInfo == null)
                return;
            // Extra entries beyond four are ignored, and if fewer than four are given, the
            // remaining slots keep whatever state they had before.
            for (int i = 0; i < slotsInfo.Length && i < slotsCount; i++ )
            {
                ChestSlotInfo slotInfo = slotsInfo[i];
                lootBoxes[i].Init(slotInfo);
            }
            // Restarting the accumulator puts the next countdown refresh a full interval after the
            // new data is shown.
            lastTimerUpdated = 0;
        }

        public void Update()
        {
            lastTimerUpdated += Time.deltaTime;
            // With a 1 second interval and 60 fps, this fires on roughly the 61st frame, once the
            // summed deltas pass 1.
            if (lastTimerUpdated > timersInterval)
            {
                for (int i = 0; i < lootBoxes.Length; i++)
                    lootBoxes[i].Update(lastTimerUpdated);
                lastTimerUpdated = 0;
            }
        }

        private void OnSlotClicked(int slotNum)
        {
            if (OnSlotClick != null)
                OnSlotClick(slotNum);
        }

        /// <summary>
        /// One chest slot: an icon, a countdown label with background, a lock image and an
        /// empty-slot icon, switched between an empty look and a filled look.
        /// </summary>
        private class ChestView
        {
            private DownloadableIcon chestImage;
            private Image timerBg;
            private ITextMeshProUGUIAdapter timerLabel;
            private ITextMeshProUGUIAdapter emptyLabel;
            private Image lockImage;
            private GameObject emptyIcon;
            private bool isActive;
            private TimeSpan maxCrackingTime;
            /// <summary>
            /// Remaining time at or below five minutes shows the open-now text instead of a
            /// countdown.
            /// </summary>
            private TimeSpan freeTime = TimeSpan.FromSeconds(300);
            /// <summary>
            /// Assigned by the owning ChestsView; the button listener invokes it directly, so it
            /// must be set before the slot can be clicked.
            /// </summary>
            public Action OnClick;
            private Timer timer = new Timer();

            public ChestView(Transform transform)
            {
                chestImage = transform.FindChildComponent<DownloadableIcon>("ImageFill/Image");
                timerBg = transform.FindChildComponent<Image>("TimeLeftBg");
                emptyLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("EmptyText");
                timerLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("TimeLeftText");
                lockImage = transform.FindChildComponent<Image>("LockImage");
                emptyIcon = transform.Find("EmptyIcon").gameObject;

                transform.GetComponent<Button>().onClick
                    .AddListener(new UnityAction(() => OnClick.Invoke()));
                // isActive is still false here, so every slot starts in the empty look until Init
                // is called.
                SetActive(isActive);
                // Lets the timer push label refreshes on its own change events, besides the
                // once-a-second refresh from Update.
                timer.OnTimeChanged += UpdateTimer;
            }

            public void Update(float deltaTime)
            {
                // Empty slots have no timer to advance.
                if (!isActive) return;
                timer.Update();
                UpdateTimer();
            }

            public void Init(ChestSlotInfo slotInfo)
            {
                // An empty slot clears the lock and shows the localized empty text; its timer and
                // cracking time keep their earlier values.
                if (slotInfo.IsEmpty)
                {
                    SetActive(false);
                    emptyLabel.Text = LocalizationManager.GetLocalizedValue("chestSlotEmpty");
                    lockImage.enabled = false;
                }
                else
                {
                    SetActive(true);
                    emptyLabel.Text = string.Empty;
                    chestImage.DownloadIcon("Sprites/LootBoxes/" + slotInfo.chest.name);
                    timer.Init(slotInfo.endTime);
                    // crackingTime is read as seconds and becomes the ceiling used when showing
                    // the countdown.
                    maxCrackingTime = TimeSpan.FromSeconds(slotInfo.chest.crackingTime);
                    UpdateTimer();
                }
            }

            private void SetActive(bool isActive)
            {
                chestImage.Enabled = isActive;
                timerBg.enabled = isActive;
                timerLabel.Enabled = isActive;
                this.isActive = isActive;
                emptyIcon.SetActive(!isActive);
            }

            /// <summary>
            /// Example with crackingTime 3600 s: 4000 s left is shown as 3600 with the lock on and
            /// no prefix; 1800 s left hides the lock, adds the prefix and shows 0 h 30 min; 200 s
            /// left is within freeTime, so the open-now text is shown.
            /// </summary>
            private void UpdateTimer()
            {
                var timeLeft = timer.GetTimeLeft();
                var displayTime = timeLeft;
                if (timeLeft > maxCrackingTime)
                    displayTime = maxCrackingTime;
                // The lock stays on while the remaining time is at least the full cracking time,
                // which reads as not started yet.
                lockImage.enabled = displayTime >= maxCrackingTime;
                string prefix = !lockImage.enabled ? LocalizationManager.GetLocalizedValue("chestOpenTimerPrefix") : string.Empty;
                if (displayTime > freeTime)
                    timerLabel.Text = LocalizationManager.GetFormat("chestOpenTimer2", prefix, displayTime.Hours, displayTime.Minutes);
                else
                    timerLabel.Text = LocalizationManager.GetLocalizedValue("chestOpenNow2");
            }
        }
    }
}
