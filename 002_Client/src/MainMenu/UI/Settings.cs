/*
 * Runs the settings window: it shows the player name and lets the player link or unlink VK and
 * Google Play accounts, log out and close the window. Link clicks start asynchronous lobby
 * requests. Their callbacks either end the operation through EnableButtons, open an account select
 * window when the external account belongs to another profile, or schedule a retry through the
 * action field. Update must run every frame: it polls the VK login countdown, runs scheduled
 * retries, refreshes link icons and button states, and requests a profile refresh after each
 * finished operation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Analytics;
using Client.Network;
using Client.Network.Lobby;
using static Client.Network.Profile;
using Client.Network.Responses.Lobby;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI
{
	internal class Settings
	{
		internal Settings(MainMenuManager mainMenuManager)
		{
			this.mainMenuManager = mainMenuManager;

			// The window is instantiated once here and afterwards only toggled active; it starts
			// hidden.
			settingsObject = UnityEngine.Object.Instantiate<GameObject>(
				Resources.Load<GameObject>("Prefabs/UI/MainMenu/Settings"), mainMenuManager.canvasTransform, false);

			Transform settingsTransform = settingsObject.transform.Find("Window");
			playerName = settingsTransform.Find("PlayerName").GetComponent<ITextMeshProUGUIAdapter>();
			progressObject = settingsTransform.Find("Progress").gameObject;
			progressObject.SetActive(false);

			Button closeButton = settingsTransform.Find<Button>("CloseButton");
			closeButton.onClick.AddListener(() =>
			{
				mainMenuManager.lobbyNetwork.SendAnalyticsEvent(new AnalyticsData("SettingsWindowClose"));

				settingsObject.SetActive(false);
			});

			Button vkGamesButton = settingsTransform.Find<Button>("VkGamesButton");
			vkGamesButton.onClick.AddListener(() => { VkApi.OpenGroup(VkGamesGroup); });
			Button vkGroupButton = settingsTransform.Find<Button>("VkGroupButton");
			vkGroupButton.onClick.AddListener(() => { VkApi.OpenGroup(VkAppGroup); });

			LinkAccountItem vkItem = new LinkAccountItem
				{button = settingsTransform.Find<Button>("VkLinkButton"), linkedImage = settingsTransform.Find<Image>("VkLinkedImage")};
			LinkAccountItem googlePlayItem = new LinkAccountItem
			{
				button = settingsTransform.Find<Button>("GooglePlayLinkButton"),
				linkedImage = settingsTransform.Find<Image>("GooglePlayLinkedImage")
			};
			// These buttons are toggled by DisableButtons and EnableButtons alongside the link
			// buttons; the invite button comes first because Escape handling reads its
			// interactable state.
			otherButtons = new[]
			{
				settingsTransform.Find<Button>("VkInviteButton"), vkGamesButton, vkGroupButton, closeButton
			};

			vkItem.button.onClick.AddListener(() =>
			{
				mainMenuManager.lobbyNetwork.SendAnalyticsEvent(new AnalyticsData("VkLinkButtonClick"));

				LinkVkAccountButtonClicked();
			});
			googlePlayItem.button.onClick.AddListener(() =>
			{
				mainMenuManager.lobbyNetwork.SendAnalyticsEvent(new AnalyticsData("GooglePlayLinkButtonClick"));

				LinkGooglePlayAccountButtonClicked();
			});

			items.Add(LinkedAccount.LinkedAccountType.Vk, vkItem);
			items.Add(LinkedAccount.LinkedAccountType.GooglePlay, googlePlayItem);

			settingsObject.SetActive(false);

			logoutWindowObject = settingsTransform.transform.Find("LogoutWindow").gameObject;
			logoutWindowBodyText = logoutWindowObject.transform.Find<ITextMeshProUGUIAdapter>("Window/BodyText");
			logoutWindowObject.transform.Find<Button>("Window/LogoutButton").onClick.AddListener(Logout);
			// Cancelling only hides the prompt; logoutAccountType is overwritten by the next link
			// button click.
			logoutWindowObject.transform.Find<Button>("Window/CancelButton").onClick.AddListener(() => { logoutWindowObject.SetActive(false); });

			logoutWindowObject.SetActive(false);
		}

		/// <summary>
		/// Signs out of the provider picked by the link button that opened the prompt, then forces
		/// every link icon to refresh.
		/// </summary>
		private void Logout()
		{
			switch (logoutAccountType)
			{
				case LinkedAccount.LinkedAccountType.Vk:
					VkApi.Logout();
					break;
				case LinkedAccount.LinkedAccountType.GooglePlay:
					GooglePlayApi.Logout();
					break;
			}

			UpdateItems(true);

			logoutWindowObject.SetActive(false);

			// When the local profile lists exactly one linked account, the lobby session is ended
			// too and the main menu is reloaded.
			if (mainMenuManager.lobbyNetwork.LocalProfile.linkedAccounts.Length == 1)
			{
				mainMenuManager.lobbyNetwork.Logout();
				settingsObject.SetActive(false);

				Main.LoadMainMenu(false, false);
			}
		}

		internal void Show()
		{
			// The show event is sent only on a hidden-to-shown change; SetAsLastSibling draws the
			// window above the canvas's other children.
			if (settingsObject.activeSelf == false)
				mainMenuManager.lobbyNetwork.SendAnalyticsEvent(new AnalyticsData("SettingsWindowShow"));
			settingsObject.SetActive(true);
			settingsObject.transform.SetAsLastSibling();
		}

		/// <summary>
		/// A VK entry already in the profile turns the click into a logout prompt. Otherwise, with
		/// a VK session present the link request goes out directly; without one a login starts and
		/// Update checks its outcome through waitVkLogin.
		/// </summary>
		private void LinkVkAccountButtonClicked()
		{
			if (mainMenuManager.lobbyNetwork.LocalProfile.linkedAccounts.Any(a => a.linkedAccountType == LinkedAccount.LinkedAccountType.Vk))
			{
				logoutAccountType = LinkedAccount.LinkedAccountType.Vk;
				logoutWindowBodyText.Text = LocalizationManager.GetFormat("logout_window_body", logoutAccountType);
				logoutWindowObject.SetActive(true);
				return;
			}

			DisableButtons();

			if (VkApi.IsLoggedIn())
			{
				LinkVkAccount(LinkAccountMode.DontReplaceOther);
				return;
			}

			// Update decrements this once per call: 2 becomes 1 on the first call and 0 on the
			// second, when the VK session is checked.
			waitVkLogin = 2;
			VkApi.Login();
		}

		private void LinkGooglePlayAccountButtonClicked()
		{
			// A signed-in Google Play session counts as linked here, since UpdateItems signs out
			// any session that does not match a linked profile account.
			if (GooglePlayApi.IsLoggedIn)
			{
				logoutAccountType = LinkedAccount.LinkedAccountType.GooglePlay;
				logoutWindowBodyText.Text = LocalizationManager.GetFormat("logout_window_body", logoutAccountType);
				logoutWindowObject.SetActive(true);
				return;
			}

			DisableButtons();

			LinkGooglePlayAccount(LinkAccountMode.DontReplaceOther);
		}

		private void LinkVkAccount(LinkAccountMode linkAccountMode)
		{
			// Errors and both linked results reach the EnableButtons call at the end.
			// ReturnedOtherAccount and the account select case return early and leave the buttons
			// disabled until their follow-up ends.
			mainMenuManager.lobbyNetwork.LinkVkAccountRequest(VkApi.AccessToken, linkAccountMode, response =>
			{
				// Any open account select window is closed first, because this response answers
				// the choice made in it.
				if (accountSelectWindow != null)
				{
					UnityEngine.Object.Destroy(accountSelectWindow);
					accountSelectWindow = null;
				}

				if (response.HasError)
				{
					Debug.LogError("VK Link request error: " + response.error);
				}
				else if (response.result == LinkAccountResponse.Result.LinkedToCurrentAccount ||
				         response.result == LinkAccountResponse.Result.AlreadyLinkedToCurrentAccount)
				{
					if (response.result == LinkAccountResponse.Result.LinkedToCurrentAccount)
					{
						mainMenuManager.lobbyNetwork.LocalProfile.displayName = response.existsAccountName;
						mainMenuManager.lobbyNetwork.UpdateProfile();
					}
				}
				else if (response.result == LinkAccountResponse.Result.ReturnedOtherAccount)
				{
					// The response carries credentials of another profile, so the client signs in
					// as that profile; buttons come back only in the login callback.
					mainMenuManager.lobbyNetwork.Login(response.login, response.password, loginResponse =>
					{
						EnableButtons();
						if (!loginResponse.HasError)
							mainMenuManager.lobbyNetwork.UpdateProfile();
					});
					return;
				}
				else
				{
					// Remaining results open the choice between the current and the existing
					// profile, with buttons still disabled.
					CreateAccountSelectWindow(mainMenuManager.lobbyNetwork.LocalProfile.displayName, response.existsAccountName,
						mainMenuManager.lobbyNetwork.LocalProfile.levelInfo.level, response.existsAccountLevel,
						LinkedAccount.LinkedAccountType.Vk);
					return;
				}

				EnableButtons();
			});
		}

		private void LinkGooglePlayAccount(LinkAccountMode linkAccountMode)
		{
			// Signs in to Google Play first when needed; a failed sign-in only re-enables the
			// buttons.
			if (GooglePlayApi.IsLoggedIn)
			{
				ContinueLinkGooglePlayAccount(linkAccountMode);
			}
			else
			{
				GooglePlayApi.Login(result =>
				{
					if (!result) EnableButtons();
					else ContinueLinkGooglePlayAccount(linkAccountMode);
				});
			}
		}

		private void ContinueLinkGooglePlayAccount(LinkAccountMode linkAccountMode)
		{
			// Connection and authorization are checked before and again after the asynchronous
			// auth code request. A failure at either point signs out of Google Play so no session
			// stays open without a link.
			if (!mainMenuManager.lobbyNetwork.IsAuthorized || mainMenuManager.lobbyNetwork.NetworkStatus != LobbyNetworkStatus.Connected)
			{
				EnableButtons();
				GooglePlayApi.Logout();
				return;
			}

			GooglePlayApi.RequestAuthCode(authCode =>
			{
				if (string.IsNullOrEmpty(authCode) || !mainMenuManager.lobbyNetwork.IsAuthorized ||
				    mainMenuManager.lobbyNetwork.NetworkStatus != LobbyNetworkStatus.Connected)
				{
					EnableButtons();
					GooglePlayApi.Logout();
					Debug.LogError("Could not receive GooglePlay auth code!");

					return;
				}

				mainMenuManager.lobbyNetwork.LinkGooglePlayAccountRequest(authCode, linkAccountMode, linkResponse =>
				{
					if (accountSelectWindow != null)
					{
						UnityEngine.Object.Destroy(accountSelectWindow);
						accountSelectWindow = null;
					}

					if (linkResponse.HasError)
					{
						// A require_repeat error stores the same call in action with its delay
						// reset. Update runs it after more than 1 s while connected, or more than
						// 5 s otherwise, and the buttons stay disabled meanwhile.
						if (linkResponse.error == "require_repeat")
						{
							action = () => { ContinueLinkGooglePlayAccount(linkAccountMode); };
							actionDelayTime = 0f;
						}
						else
						{
							EnableButtons();
						}

						return;
					}

					if (linkResponse.result == LinkAccountResponse.Result.LinkedToCurrentAccount ||
					    linkResponse.result == LinkAccountResponse.Result.AlreadyLinkedToCurrentAccount)
					{
						EnableButtons();
					}
					else if (linkResponse.result == LinkAccountResponse.Result.AlreadyLinkedToOtherAccount)
					{
						CreateAccountSelectWindow(mainMenuManager.lobbyNetwork.LocalProfile.displayName, linkResponse.existsAccountName,
							mainMenuManager.lobbyNetwork.LocalProfile.levelInfo.level, linkResponse.existsAccountLevel,
							LinkedAccount.LinkedAccountType.GooglePlay);
						return;
					}
					else
					{
						EnableButtons();
					}

					mainMenuManager.lobbyNetwork.UpdateProfile();
				});
			});
		}

		/// <summary>
		/// Both choice buttons disable themselves and each other after one click, and the window is
		/// destroyed when the link response for that choice arrives. Keep mine resends the request
		/// with ReplaceOther; use other resends it with UseOther.
		/// </summary>
		private void CreateAccountSelectWindow(string currentAccountName, string otherAccountName, int currentAccountLevel, int otherAccountLevel,
			LinkedAccount.LinkedAccountType currentLinkAccount)
		{
			mainMenuManager.lobbyNetwork.SendAnalyticsEvent(new AnalyticsData("AccountSelectWindowShow"));

			accountSelectWindow = UnityEngine.Object.Instantiate<GameObject>(
				Resources.Load<GameObject>("Prefabs/UI/MainMenu/AccountSelectWindow"), mainMenuManager.canvasTransform, false);

			Transform windowTransform = accountSelectWindow.transform.Find("Window");
			Button useMineButton = windowTransform.transform.Find<Button>("UseMineButton");
			useMineButton.transform.Find("PlayerName").GetComponent<ITextMeshProUGUIAdapter>().Text =
				LocalizationManager.GetFormat("account_link_my_button", currentAccountName, currentAccountLevel);

			GameObject useOtherButtonObject = windowTransform.transform.Find("UseOtherButton").gameObject;
			useOtherButtonObject.transform.Find("PlayerName").GetComponent<ITextMeshProUGUIAdapter>().Text =
				LocalizationManager.GetFormat("account_link_other_button", otherAccountName, otherAccountLevel);

			windowTransform.Find("BodyText").GetComponent<ITextMeshProUGUIAdapter>().Text =
				LocalizationManager.GetFormat("account_select_body", currentLinkAccount, otherAccountName, otherAccountLevel);

			Button useOtherButton = useOtherButtonObject.GetComponent<Button>();

			useMineButton.onClick.AddListener(() =>
			{
				mainMenuManager.lobbyNetwork.SendAnalyticsEvent(new AnalyticsData("UseMineButtonClick"));

				useMineButton.interactable = false;
				useOtherButton.interactable = false;

				switch (currentLinkAccount)
				{
					case LinkedAccount.LinkedAccountType.Vk:
						LinkVkAccount(LinkAccountMode.ReplaceOther);
						break;
					case LinkedAccount.LinkedAccountType.GooglePlay:
						LinkGooglePlayAccount(LinkAccountMode.ReplaceOther);
						break;
				}
			});

			useOtherButton.onClick.AddListener(() =>
			{
				mainMenuManager.lobbyNetwork.SendAnalyticsEvent(new AnalyticsData("UseOtherButtonClick"));

				useMineButton.interactable = false;
				useOtherButton.interactable = false;

				switch (currentLinkAccount)
				{
					case LinkedAccount.LinkedAccountType.Vk:
						LinkVkAccount(LinkAccountMode.UseOther);
						break;
					case LinkedAccount.LinkedAccountType.GooglePlay:
						LinkGooglePlayAccount(LinkAccountMode.UseOther);
						break;
				}
			});
		}

		/// <summary>
		/// Marks an operation in progress. It shows the progress object and blocks every link and
		/// other button, and buttonsDisabled stops Update from turning the link buttons back on.
		/// </summary>
		private void DisableButtons()
		{
			buttonsDisabled = true;
			progressObject.SetActive(true);

			foreach (LinkAccountItem item in items.Values)
				item.button.interactable = false;

			foreach (Button button in otherButtons)
				button.interactable = false;
		}

		private void EnableButtons()
		{
			progressObject.SetActive(false);
			buttonsDisabled = false;

			foreach (LinkAccountItem item in items.Values)
				item.button.interactable = true;

			foreach (Button button in otherButtons)
				button.interactable = true;

			// Each finished operation asks Update for one profile refresh once no profile request
			// is running.
			requireUpdateProfile = true;
		}

		/// <summary>
		/// Recomputes whether each type counts as linked and toggles its icon only on a change, or
		/// always when forceUpdate is set.
		/// </summary>
		private void UpdateItems(bool forceUpdate = false)
		{
			foreach (KeyValuePair<LinkedAccount.LinkedAccountType, LinkAccountItem> item in items)
			{
				bool isLinked = false;
				switch (item.Key)
				{
					case LinkedAccount.LinkedAccountType.Vk:
						// VK counts as linked only when there is both a VK session and a VK entry
						// in the profile.
						isLinked = VkApi.IsLoggedIn() && mainMenuManager.lobbyNetwork.LocalProfile.linkedAccounts.Any(a => a.linkedAccountType == LinkedAccount.LinkedAccountType.Vk);
						break;
					case LinkedAccount.LinkedAccountType.GooglePlay:
						// The breaks inside this loop leave only the foreach, not the switch.
						// Google Play counts as linked when a profile entry exists, a session is
						// active and the session UserId equals the entry id; a session for a
						// different user is signed out.
						foreach (LinkedAccount account in mainMenuManager.lobbyNetwork.LocalProfile.linkedAccounts)
						{
							if (account.linkedAccountType == LinkedAccount.LinkedAccountType.GooglePlay)
							{
								if (!GooglePlayApi.IsLoggedIn)
									break;

								if (GooglePlayApi.UserId != account.id)
								{
									GooglePlayApi.Logout();
									break;
								}

								isLinked = true;
								break;
							}
						}

						// A session that matches no linked account is signed out, so the icon and
						// the session state agree.
						if (!isLinked)
						{
							if (GooglePlayApi.IsLoggedIn)
							{
								Debug.Log("AUTO LOGOUT");
								GooglePlayApi.Logout();
							}
						}

						break;
				}

				if (item.Value.isLinkedOnLastUpdate != isLinked || forceUpdate)
				{
					item.Value.isLinkedOnLastUpdate = isLinked;
					item.Value.linkedImage.enabled = isLinked;
				}
			}
		}

		internal void Update()
		{
			// The L key ends the lobby session and reloads the main menu, whatever state this
			// window is in.
			if (Input.GetKeyDown(KeyCode.L))
			{
				mainMenuManager.lobbyNetwork.Logout();
				Main.LoadMainMenu(false, false);
			}

			if (mainMenuManager.lobbyNetwork.NetworkStatus == LobbyNetworkStatus.Connected && mainMenuManager.lobbyNetwork.IsAuthorized)
			{
				// The refresh flag is consumed only when no profile request is running, so the
				// refresh waits instead of overlapping one.
				if (requireUpdateProfile &&
				    mainMenuManager.lobbyNetwork.RequestingProfileStatus != RequestingProfileStatus.InProgress)
				{
					requireUpdateProfile = false;
					mainMenuManager.lobbyNetwork.UpdateProfile();
				}

				playerName.Text = mainMenuManager.lobbyNetwork.LocalProfile.displayName;
			}

			// A scheduled retry runs at once without authorization. While connected it waits for
			// more than 1 s of unscaled time, otherwise for more than 5 s; at 60 frames per second
			// the connected case fires around the 61st frame. Both delayed cases enable
			// LobbyNetworkManager and Authorization before running it.
			if (action != null)
			{
				if (!mainMenuManager.lobbyNetwork.IsAuthorized)
				{
					Debug.LogError("Link action failed with GS authorization!");

					action();
					action = null;
				}
				else if (mainMenuManager.lobbyNetwork.NetworkStatus == LobbyNetworkStatus.Connected)
				{
					actionDelayTime += Time.unscaledDeltaTime;

					if (actionDelayTime > 1.0f)
					{
						LobbyNetworkManager.enabled = true;
						Authorization.enabled = true;

						action();
						action = null;
					}
				}
				else
				{
					actionDelayTime += Time.unscaledDeltaTime;

					if (actionDelayTime > 5.0f)
					{
						Debug.LogError("Link action failed with network error!");

						LobbyNetworkManager.enabled = true;
						Authorization.enabled = true;

						action();
						action = null;
					}
				}
			}

			if (Input.GetKeyDown(KeyCode.Escape))
			{
				// Escape closes the window only when nothing is pending: no operation, no logout
				// prompt or account select window, and the first other button interactable.
				if (!buttonsDisabled && settingsObject.activeSelf && !logoutWindowObject.activeSelf && otherButtons[0].interactable && accountSelectWindow == null)
				{
					mainMenuManager.lobbyNetwork.SendAnalyticsEvent(new AnalyticsData("SettingsWindowClose"));
					settingsObject.SetActive(false);
				}
			}

			// While idle the link buttons follow the connection state; during an operation
			// DisableButtons keeps them off.
			if (!buttonsDisabled)
			{
				bool enabled = mainMenuManager.lobbyNetwork.NetworkStatus == LobbyNetworkStatus.Connected &&
				               mainMenuManager.lobbyNetwork.IsAuthorized;
				items[LinkedAccount.LinkedAccountType.Vk].button.interactable = enabled;
				items[LinkedAccount.LinkedAccountType.GooglePlay].button.interactable = enabled;
			}


			// Icons are refreshed every frame while the window is shown, a profile has arrived and
			// nothing is pending.
			if (mainMenuManager.lobbyNetwork.ProfileReceived && settingsObject.activeSelf && !buttonsDisabled)
				UpdateItems(true);

			if (waitVkLogin > 0)
			{
				waitVkLogin--;

				if (waitVkLogin == 0)
				{
					// This is the second Update after VkApi.Login. If a session is present the
					// link request is sent; otherwise the operation ends.
					if (VkApi.IsLoggedIn())
					{
						LinkVkAccount(LinkAccountMode.DontReplaceOther);
					}
					else
					{
						EnableButtons();
					}
				}
			}
		}

		public const int VkGamesGroup = 120730815;
		public const int VkAppGroup = 165617396;
		private readonly MainMenuManager mainMenuManager;
		private readonly GameObject settingsObject;
		private readonly ITextMeshProUGUIAdapter playerName;
		private readonly GameObject progressObject;

		private readonly Dictionary<LinkedAccount.LinkedAccountType, LinkAccountItem> items = new Dictionary<LinkedAccount.LinkedAccountType, LinkAccountItem>();
		private byte waitVkLogin;

		private GameObject accountSelectWindow;

		private readonly Button[] otherButtons;

		private readonly GameObject logoutWindowObject;
		private readonly ITextMeshProUGUIAdapter logoutWindowBodyText;

		private bool buttonsDisabled;

		/// <summary>
		/// Retry stored by the Google Play link callback and run by Update; actionDelayTime counts
		/// unscaled seconds since it was set.
		/// </summary>
		private Action action;
		private float actionDelayTime;

		private bool requireUpdateProfile;

		/// <summary>
		/// Provider to sign out of if the logout prompt is confirmed.
		/// </summary>
		private LinkedAccount.LinkedAccountType logoutAccountType;


		private class LinkAccountItem
		{
			/// <summary>
			/// Last linked state shown, so UpdateItems can skip icons that did not change.
			/// </summary>
			public bool isLinkedOnLastUpdate;
			public Button button;
			public Image linkedImage;
		}
	}
}
