/*
 * Shows one chest slot: a name header, a countdown until the chest opens, and buttons to open it
 * for gold or for free. Init stores the slot and draws its state at once. Update, which the owner
 * calls each frame, then redraws it about once a second from the slot's time left and cracking
 * cost. Clicks on either button are passed on as events that carry the stored slot, so Init has to
 * run before a click means anything.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Client.Lobby;
using Client.UI;

namespace Client.MainMenu.UI
{
	class ChestView : MenuView
	{
		public event System.Action<ChestSlotInfo> OnOpenForGoldClick;
		public event System.Action<ChestSlotInfo> OnOpenForFreeClick;

		RectTransform openForGoldObj;
		RectTransform openForFreeObj;
		RectTransform lockedObj;
		ITextMeshProUGUIAdapter openForGoldLabel;
		ITextMeshProUGUIAdapter openForFreeLabel;
		ITextMeshProUGUIAdapter timerLabel;
		ITextMeshProUGUIAdapter chestNameLabel;
		CanvasGroup interactiveObjectsGroup;

		bool isNewChest;

		ChestSlotInfo slotInfo;

		const float updateInterval = 1.0f;
		float lastUpdateTime;

		/// <summary>
		/// True when the button group is hidden. Setting it fades the group to alpha 0 and also
		/// stops the group from blocking raycasts, so hidden buttons cannot be clicked.
		/// </summary>
		public bool HeaderOnly
		{
			get
			{
				return this.interactiveObjectsGroup.alpha == 0f;
			}
			set
			{
				this.interactiveObjectsGroup.alpha = value ? 0f : 1f;
				this.interactiveObjectsGroup.blocksRaycasts = !value;
			}
		}

		/// <summary>
		/// Button positions are captured from the prefab so the free button can go back to its
		/// place after being centred for a chest that costs nothing.
		/// </summary>
		Dictionary<RectTransform, Vector2> defaultAnchoredPositions = new Dictionary<RectTransform, Vector2>(2);

		public ChestView(Transform parent) : base(parent, "Prefabs/UI/MainMenu/ChestView")
		{
			openForGoldObj = Transform.FindChildComponent<RectTransform>("Group/ButtonOpenGold");
			openForFreeObj = Transform.FindChildComponent<RectTransform>("Group/ButtonOpenFree");
			lockedObj = Transform.FindChildComponent<RectTransform>("Group/TimerBg");
			openForGoldLabel = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("Group/ButtonOpenGold/Text");
			openForFreeLabel = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("Group/ButtonOpenFree/Text");
			timerLabel = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("Group/TimerBg/TimerLabel");
			chestNameLabel = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("ChestNameLabel");
			interactiveObjectsGroup = Transform.FindChildComponent<CanvasGroup>("Group");

			defaultAnchoredPositions.Add(openForGoldObj, openForGoldObj.anchoredPosition);
			defaultAnchoredPositions.Add(openForFreeObj, openForFreeObj.anchoredPosition);
			openForGoldObj.GetComponent<Button>().onClick.AddListener(OnOpenForGoldClicked);
			openForFreeObj.GetComponent<Button>().onClick.AddListener(OnOpenForFreeClicked);
		}

		public void Init(ChestSlotInfo slotInfo, bool newChest)
		{
			this.slotInfo = slotInfo;
			this.isNewChest = newChest;
			UpdateTimerAndCost();
			lastUpdateTime = 0; // Next update after updateInterval, not immediately after this UpdateTimerAndCost()
			SetHeaderName(slotInfo.chest.name);
		}

		/// <summary>
		/// The localization key is the chest name with a chest_ prefix.
		/// </summary>
		public void SetHeaderName(string name)
		{
			chestNameLabel.Text = LocalizationManager.GetLocalizedValue("chest_" + name);
		}
      
		public void Update()
		{
			// Nothing is refreshed while the view is hidden or while the slot holds no chest.
			if (!this.enabled || this.slotInfo.IsEmpty)
				return;

			// Frame time builds up until it passes one second and then resets, so the labels
			// change at most about once per second.
			lastUpdateTime += Time.deltaTime;
			if (lastUpdateTime > updateInterval)
			{
				lastUpdateTime = 0;
				UpdateTimerAndCost();
			}
		}

		void UpdateTimerAndCost()
		{
			// Time left is capped at the chest's cracking time, so the timer never shows more than
			// one full crack.
			float timeLeft = slotInfo.GetTimeLeft() > slotInfo.chest.crackingTime ? slotInfo.chest.crackingTime : slotInfo.GetTimeLeft();
			int goldCost = slotInfo.GetCrackingCost();

			if (goldCost == 0)
			{
				lockedObj.gameObject.SetActive(false);
				openForGoldObj.gameObject.SetActive(false);
				openForFreeObj.anchoredPosition = new Vector2(0, openForFreeObj.anchoredPosition.y);
			}

			// With a cost of zero the timer and the gold button are hidden and the free button
			// moves to x = 0. Any other cost restores the free button's prefab position.
			lockedObj.gameObject.SetActive(goldCost != 0);
			openForGoldObj.gameObject.SetActive(lockedObj.gameObject.activeSelf);
			openForFreeObj.anchoredPosition = goldCost == 0 ? new Vector2(0, openForFreeObj.anchoredPosition.y) : defaultAnchoredPositions[openForFreeObj];

			if (lockedObj.gameObject.activeSelf)
			{
				openForGoldLabel.Text = LocalizationManager.GetFormat("chestOpenNow", goldCost);

				// Splits the seconds into whole hours and minutes, truncating. For example, 5400 s
				// gives 1 h 30 min, and 59 s gives 0 h 0 min.
				int timerHours = (int)(timeLeft / 3600.0f);
				int timerMinutes = (int)((timeLeft - timerHours * 3600) / 60.0f);
				timerLabel.Text = LocalizationManager.GetFormat("chestOpenTimer", timerHours, timerMinutes);
			}

			// A chest with no cost is labelled as free to open. Otherwise the wording depends on
			// whether Init marked the chest as new.
			openForFreeLabel.Text = goldCost == 0 ? LocalizationManager.GetLocalizedValue("chestOpenFree") :
				(isNewChest ? LocalizationManager.GetLocalizedValue("chestOpeningStart") : LocalizationManager.GetLocalizedValue("chestOpeningLater"));
		}

		void OnOpenForGoldClicked()
		{
			if (this.OnOpenForGoldClick != null)
				this.OnOpenForGoldClick(slotInfo);
		}

		void OnOpenForFreeClicked()
		{
			if (this.OnOpenForFreeClick != null)
				this.OnOpenForFreeClick(slotInfo);
		}
	}
}
