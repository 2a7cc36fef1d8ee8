/*
 * Menu panel for the weekly event. It shows the player's place and the time left while an event
 * runs, the reward screen after one ends, or a waiting label until profile data arrives.
 * UpdateInfo takes the lobby profile and picks the screen, while a Timer drives the countdown
 * label and raises OnEventTimerElapsed at zero. The TournamentAccessed setter and Update together
 * run a one-shot glow and tooltip, which the rewards button and ResetGlow turn off. Clicks are
 * passed out through the three events rather than handled here.
 */
using System;
using System.Linq;
using Client.Lobby;
using Client.Network;
using Client.Network.Lobby;
using Client.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Client.MainMenu.UI
{
	internal class WeeklyEventInfoWindow : MenuView
	{
		public event Action OnGetRewardButton;
		public event Action OnInfoButton;
		public event Action OnEventTimerElapsed;

		/// <summary>
		/// Index 0 is the running-event place label, index 1 the reward-screen one.
		/// </summary>
		private ITextMeshProUGUIAdapter[] placeLabel = new ITextMeshProUGUIAdapter[2];
		private ITextMeshProUGUIAdapter timeLeftLabel;
		private ITextMeshProUGUIAdapter getRewardButtonLabel;
		private GameObject eventInfoObj;
		private GameObject getRewardScreenObj;
		private GameObject waitingForDataObj;
		private Animator glowAnimator;
		private Button getRewardButton;
		/// <summary>
		/// 0 means no glow pending, 1 means access was denied and the glow is armed, 2 means access
		/// was then granted and Update should show the glow once.
		/// </summary>
		private int glowState = 0;
		private bool tournamentAccessed;

		public bool TournamentAccessed
		{
			get
			{
				return tournamentAccessed;
			}
			// Example: setting false gives 1, then setting true gives 2, and the next Update shows
			// the glow and returns to 0; setting true from 0 leaves it at 0, so the glow fires
			// only after a false-to-true change.
			set
			{
				tournamentAccessed = value;
				if (!tournamentAccessed)
				{
					glowState = 1;
				}
				else if (glowState == 1)
				{
					glowState = 2;
				}

				if (enabled)
				{
					Show();
				}
			}
		}

		private Timer timer = new Timer();
		private Profile profile;
		private GameObject tooltip;

		public WeeklyEventInfoWindow(Transform parent) : base(parent, ResourcesInfo.weeklyEventInfoWindowPrefab)
		{
			eventInfoObj = Transform.Find("CurrentEventInfo").gameObject;
			getRewardScreenObj = Transform.Find("GetRewardScreen").gameObject;
			getRewardButton = Transform.FindChildComponent<Button>("GetRewardScreen/GetRewardButton");
			getRewardButton.onClick.AddListener(OnGetRewardButtonClick);

			placeLabel[0] = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("CurrentEventInfo/PlaceLabel");
			placeLabel[1] = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("GetRewardScreen/PlaceLabel");
			timeLeftLabel = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("CurrentEventInfo/TimeLeftText");
			getRewardButtonLabel = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("GetRewardScreen/GetRewardButton/ResultComment");
			waitingForDataObj = Transform.Find("WaitingForDataLabel").gameObject;
			tooltip = Transform.Find("Tooltip").gameObject;

			var tooltipAnim = tooltip.GetComponent<Animation>();
			waitingForDataObj.GetComponent<Button>().onClick.AddListener(() =>
			{
				if (!tooltipAnim.isPlaying)
				{
					tooltipAnim.Play();
				}
			});

			Transform.FindChildComponent<Button>("CurrentEventInfo/RewardsButton").onClick.AddListener(() =>
			{
				ResetGlow();
				OnInfoButton?.Invoke();
			});

			glowAnimator = Transform.Find("Glow").GetComponent<Animator>();
			timer.OnTimeChanged += UpdateTimeLeftLabel;
			// Raises OnEventTimerElapsed whenever the timer reports a change and no time is left.
			timer.OnTimeChanged += () =>
			{
				if (timer.GetTimeLeft() == TimeSpan.Zero)
					OnEventTimerElapsed?.Invoke();
			};
		}

		/// <summary>
		/// Stops the tooltip mid-animation and forces it fully transparent so it does not stay
		/// half-visible.
		/// </summary>
		internal void ResetGlow()
		{
			glowState = 0;
			tooltip.GetComponent<Animation>().Stop();
			tooltip.GetComponent<CanvasGroup>().alpha = 0f;
			glowAnimator.SetBool("Enabled", false);
		}

		public void Update()
		{
			timer.Update();
			if (glowState > 1)
			{
				glowState = 0;
				tooltip.GetComponentInChildren<ITextMeshProUGUIAdapter>().Text =
					LocalizationManager.GetLocalizedValue("weeklyEventAvailableTooltip");
				tooltip.GetComponent<Animation>().Stop();
				tooltip.GetComponent<CanvasGroup>().alpha = 1f;
				glowAnimator.SetBool("Enabled", true);
			}
		}

		public override void Show()
		{
			base.Show();
			// Until UpdateInfo has supplied a profile, showing the panel shows the waiting label
			// instead of either screen.
			if (profile == null)
				SetWaitingForData();
		}

		public void UpdateInfo(Profile localPlayerProfile)
		{
			profile = localPlayerProfile;
			waitingForDataObj.SetActive(false);

			WeeklyEventInfo currentEventInfo = localPlayerProfile.curWeeklyEventInfo;
			WeeklyEventInfo lastEventInfo = localPlayerProfile.lastWeeklyEventInfo;

			if (currentEventInfo.id != 0)
			{
				// endTime is read as milliseconds since the Unix epoch; e.g. 86,400,000 lands one
				// day after it.
				DateTime endDateTime =
					new DateTime(1970, 1, 1) +
					TimeSpan.FromMilliseconds(localPlayerProfile.curWeeklyEventInfo.endTime);
				timer.Init(endDateTime);

				UpdateEventsInfo(localPlayerProfile);
			}
			else if (lastEventInfo.id != 0)
			{
				UpdateEventCompleted(lastEventInfo);
			}
			else
			{
				// Neither a current nor a past event: the screen switch and label update below are
				// skipped.
				SetWaitingForData();
				return;
			}

			// Exactly one of the two screens ends up active; the reward button is clickable only
			// on the reward screen, which also re-enables it after a click.
			eventInfoObj.SetActive(currentEventInfo.id != 0);
			getRewardScreenObj.SetActive(!eventInfoObj.activeSelf);
			getRewardButton.interactable = getRewardScreenObj.activeSelf;

			UpdateTimeLeftLabel();
		}

		private void SetWaitingForData()
		{
			getRewardScreenObj.SetActive(false);
			eventInfoObj.SetActive(false);
			waitingForDataObj.SetActive(true);
		}

		private void UpdateEventsInfo(Profile profile)
		{
			if (Transform == null)
			{
				return;
			}

			// First throws if the profile's id is not among the participants; the Transform check
			// above only covers a destroyed view.
			var localPlayer = profile.curWeeklyEventInfo.participants.First(info => info.id == profile.id);
			placeLabel[0].Text = localPlayer.rank.ToString();
		}

		private void UpdateTimeLeftLabel()
		{
			TimeSpan timeLeft = timer.GetTimeLeft();
			// Shows the two largest units: 1 day 5 h 30 min gives days 1 and hours 5; 3 h 20 min
			// gives hours 3 and minutes 20; anything under an hour gives minutes and seconds.
			if (timeLeft.Days > 0)
				timeLeftLabel.Text = LocalizationManager.GetFormat("weTimeLeftDays",
					timeLeft.Days, timeLeft.Hours);
			else if (timeLeft.Hours > 0)
				timeLeftLabel.Text = LocalizationManager.GetFormat("weTimeLeftHours",
					timeLeft.Hours, timeLeft.Minutes);
			else
				timeLeftLabel.Text = LocalizationManager.GetFormat("weTimeLeftMinuts",
					timeLeft.Minutes, timeLeft.Seconds);
		}

		private void UpdateEventCompleted(WeeklyEventInfo lastEventInfo)
		{
			bool reachedOneOfPlaces = false;
			// First throws unless some participant is flagged as the local player.
			int localPlace = lastEventInfo.participants
				.First(participant => participant.isLocalPlayer).rank;
			foreach (TournamentRewardInfo t in lastEventInfo.rewardsInfo)
			{
				// A requirement at or above the local rank counts as reached; e.g. rank 4 against
				// requirements 1, 3 and 10 qualifies through 10.
				if (t.placeRequirement >= localPlace)
				{
					reachedOneOfPlaces = true;
					break;
				}
			}

			// The reward text needs both a reached place and the event's reward flag; otherwise
			// the button invites signing up for a new tournament.
			getRewardButtonLabel.Text =
				(reachedOneOfPlaces && lastEventInfo.reward)
					? LocalizationManager.GetLocalizedValue("getReward")
					: LocalizationManager.GetLocalizedValue("signUpNewTournament");
			placeLabel[1].Text = localPlace.ToString();
		}

		private void OnGetRewardButtonClick()
		{
			// Disabled before raising the event so repeated clicks do not raise it again;
			// UpdateInfo turns it back on while the reward screen is showing.
			getRewardButton.interactable = false;
			OnGetRewardButton?.Invoke();
		}
	}
}
