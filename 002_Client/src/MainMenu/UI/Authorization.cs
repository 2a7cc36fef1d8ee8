/*
 * Shows the sign-in window once the lobby connection is up and the player is not yet authorized,
 * and runs one of three sign-in paths: guest, Google Play or VK. Update drives everything. It
 * creates the window, destroys it when the lobby reports authorization, gates buttons on the
 * connection, spins the progress image and counts down the VK wait. Each path sets
 * authorizationInProgress, shows the spinner and a status text, and in its final callback clears
 * the flag. It then either destroys the window on success or restores the buttons on failure.
 * While the flag is set, Update neither counts down the VK wait nor creates a new window.
 */
using Client.Analytics;
using Client.Network;
using Client.Network.Lobby;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI
{
	public class Authorization
	{
		private readonly MainMenuManager mainMenuManager;

		/// <summary>
		/// Static, so it is shared by every instance; while false, Update returns at once and
		/// nothing here is created or advanced.
		/// </summary>
		public static bool enabled = true;
		private GameObject authorizationWindow;
		private GameObject vkButtonObject;
		private GameObject googlePlayButtonObject;
		private GameObject guestButtonObject;
		private Button vkButton;
		private Button guestButton;
		private Button googlePlayButton;
		private Text stateText;
		private RectTransform stateImageTransform;
		/// <summary>
		/// Frames left before Update checks whether the VK platform login finished; 0 means no VK
		/// login is pending.
		/// </summary>
		private byte waitVkLogin = 0;
		/// <summary>
		/// Set by each sign-in path before its network request and cleared in its callback; Update
		/// skips window creation and the VK countdown while it is true.
		/// </summary>
		private bool authorizationInProgress = false;

		internal Authorization(MainMenuManager mainMenuManager)
		{
			this.mainMenuManager = mainMenuManager;
		}

		/// <summary>
		/// Called from Update only when no window exists, so the lookups and listeners below are
		/// wired once per window instance. Each named child must exist in the prefab, since every
		/// Find result is used without a check.
		/// </summary>
		private void CreateAuthorizationWindow()
		{
			mainMenuManager.lobbyNetwork.SendAnalyticsEvent(new AnalyticsData("ShowAuthorizationWindow"));

			authorizationWindow =
				Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/MainMenu/AuthorizationWindow"),
					mainMenuManager.canvasTransform, false);
			stateText = authorizationWindow.transform.Find<Text>("State");
			stateText.enabled = false;
			stateImageTransform = authorizationWindow.transform.Find<RectTransform>("StateImage");
			stateImageTransform.gameObject.SetActive(false);

			vkButtonObject = authorizationWindow.transform.Find("VkButton").gameObject;
			googlePlayButtonObject = authorizationWindow.transform.Find("GooglePlayButton").gameObject;
			guestButtonObject = authorizationWindow.transform.Find("GuestButton").gameObject;
			vkButton = vkButtonObject.GetComponent<Button>();
			vkButton.onClick.AddListener(() =>
			{
				mainMenuManager.lobbyNetwork.SendAnalyticsEvent(new AnalyticsData("VkAuthorizationClick"));
				HideAuthButtons();

				// An existing VK session sends its token to the lobby straight away; otherwise the
				// platform login starts and Update checks the outcome two frames later.
				if (VkApi.IsLoggedIn())
				{
					LoginVk();
				}
				else
				{
					stateImageTransform.gameObject.SetActive(true);
					stateText.enabled = true;
					stateText.text = LocalizationManager.GetLocalizedValue("waiting_vk_platform");
					waitVkLogin = 2;

					VkApi.Login();
				}
			});
			vkButtonObject.SetActive(false);
			googlePlayButton = googlePlayButtonObject.GetComponent<Button>();
			googlePlayButton.onClick.AddListener(() =>
			{
				mainMenuManager.lobbyNetwork.SendAnalyticsEvent(
					new AnalyticsData("GooglePlayAuthorizationClick"));

				LoginViaGooglePlay();
			});

			guestButton = guestButtonObject.GetComponent<Button>();
			guestButton.onClick.AddListener(() =>
			{
				mainMenuManager.lobbyNetwork.SendAnalyticsEvent(new AnalyticsData("GuestAuthorizationClick"));
				HideAuthButtons();
				RegisterGuestAccount();
			});

			var tooltip = authorizationWindow.transform.Find<Animation>("InfoText/Tooltip");
			authorizationWindow.transform.Find<Button>("InfoText/InfoButton").onClick.AddListener(() =>
			{
				// Guarded so repeated taps do not restart the tooltip animation mid-play.
				if (!tooltip.isPlaying)
				{
					tooltip.Play();
				}
			});
		}

		private void HideAuthButtons()
		{
			guestButtonObject.SetActive(false);
			googlePlayButtonObject.SetActive(false);
		}

		private void ShowAuthButtons()
		{
			guestButtonObject.SetActive(true);
			googlePlayButtonObject.SetActive(true);
		}

		private void RegisterGuestAccount()
		{
			stateImageTransform.gameObject.SetActive(true);
			stateText.enabled = true;
			stateText.text = LocalizationManager.GetLocalizedValue("guest_account_registration");
			authorizationInProgress = true;

			// On error the spinner is hidden and the buttons come back so the player can choose
			// again; on success the window is destroyed and nulled, and Update rebuilds it only
			// while the lobby is not authorized.
			mainMenuManager.lobbyNetwork.LoginGuest(response =>
			{
				authorizationInProgress = false;

				if (response.HasError)
				{
					Debug.LogError("Guest account registration error! Details: " + response.error);
					stateImageTransform.gameObject.SetActive(false);
					stateText.enabled = false;
					ShowAuthButtons();
				}
				else
				{
					stateImageTransform.gameObject.SetActive(false);
					stateText.enabled = false;
					Object.Destroy(authorizationWindow);
					authorizationWindow = null;
				}
			});
		}

		private void LoginViaGooglePlay()
		{
			HideAuthButtons();
			stateImageTransform.gameObject.SetActive(true);
			stateText.enabled = true;
			stateText.text = LocalizationManager.GetLocalizedValue("google_play_account_registration");
			authorizationInProgress = true;

			// Three steps chained through callbacks: platform login, then an auth code request,
			// then the lobby login with that code. A failure at any step (false status, null or
			// empty code, or a lobby error) clears the in-progress flag, hides the spinner and
			// restores the buttons.
			GooglePlayApi.Login(gpStatus =>
			{
				if (!gpStatus)
				{
					authorizationInProgress = false;
					stateImageTransform.gameObject.SetActive(false);
					stateText.enabled = false;
					ShowAuthButtons();

					return;
				}

				GooglePlayApi.RequestAuthCode(authCode =>
				{
					if (string.IsNullOrEmpty(authCode))
					{
						authorizationInProgress = false;
						stateImageTransform.gameObject.SetActive(false);
						stateText.enabled = false;
						ShowAuthButtons();
						return;
					}

					mainMenuManager.lobbyNetwork.LoginGooglePlay(authCode, response =>
					{
						authorizationInProgress = false;

						if (response.HasError)
						{
							Debug.LogError("GooglePlay account registration error! Details: " + response.error);
							stateImageTransform.gameObject.SetActive(false);
							stateText.enabled = false;
							ShowAuthButtons();
						}
						else
						{
							stateImageTransform.gameObject.SetActive(false);
							stateText.enabled = false;
							Object.Destroy(authorizationWindow);
							authorizationWindow = null;
						}
					});
				});
			});
		}

		private void LoginVk()
		{
			stateImageTransform.gameObject.SetActive(true);
			stateText.enabled = true;
			stateText.text = "Получение информации об аккаунте VK...";
			authorizationInProgress = true;

			// Sends the access token held by VkApi to the lobby; success and error are handled the
			// same way as in the guest and Google Play paths.
			mainMenuManager.lobbyNetwork.LoginVk(VkApi.AccessToken, response =>
			{
				authorizationInProgress = false;

				if (response.HasError)
				{
					Debug.LogError("VK auth failed! Details: " + response.error);
					stateImageTransform.gameObject.SetActive(false);
					stateText.enabled = false;
					ShowAuthButtons();
				}
				else
				{
					stateImageTransform.gameObject.SetActive(false);
					stateText.enabled = false;
					Object.Destroy(authorizationWindow);
					authorizationWindow = null;
				}
			});
		}

		internal void Update()
		{
			if (!enabled)
			{
				return;
			}

			if (authorizationWindow != null)
			{
				// Closes the window as soon as the lobby reports authorization, whichever path
				// brought it about.
				if (mainMenuManager.lobbyNetwork.IsAuthorized)
				{
					Object.Destroy(authorizationWindow);
					authorizationWindow = null;

					return;
				}

				// Only the VK and guest buttons follow the connection state; both become clickable
				// again on the frame the status returns to Connected.
				bool isReady = mainMenuManager.lobbyNetwork.NetworkStatus == LobbyNetworkStatus.Connected;
				vkButton.interactable = isReady;
				guestButton.interactable = isReady;

				if (stateImageTransform.gameObject.activeSelf)
				{
					// Spins the progress image by 360 degrees per second of frame time, one full
					// turn per second.
					stateImageTransform.Rotate(new Vector3(0, 0, 1), Time.deltaTime * 360);
				}
			}

			//Timer for VK platform initialization
			if (mainMenuManager.lobbyNetwork.IsAuthorized || authorizationInProgress)
			{
				return;
			}
			else if (waitVkLogin > 0)
			{
				// Worked example: a VK click sets 2; the next Update lowers it to 1 and returns;
				// the one after lowers it to 0 and checks VkApi.IsLoggedIn, then either sends the
				// token or restores the buttons. Frames where authorization is in progress or done
				// do not count down.
				waitVkLogin--;
				if (waitVkLogin == 0)
				{
					if (VkApi.IsLoggedIn())
					{
						LoginVk();
					}
					else
					{
						stateImageTransform.gameObject.SetActive(false);
						stateText.enabled = false;
						ShowAuthButtons();
					}
				}
				else
				{
					return;
				}
			}

			if (authorizationWindow == null && mainMenuManager.lobbyNetwork.NetworkStatus == LobbyNetworkStatus.Connected
			                                && !mainMenuManager.lobbyNetwork.IsAuthorized)
			{
				CreateAuthorizationWindow();

				// An existing Google Play session signs in automatically right after the window
				// appears, without a click.
				if (GooglePlayApi.IsLoggedIn)
				{
					mainMenuManager.lobbyNetwork.SendAnalyticsEvent(
						new AnalyticsData("GooglePlayAuthorizationAuto"));

					LoginViaGooglePlay();
				}
			}
		}
	}
}
