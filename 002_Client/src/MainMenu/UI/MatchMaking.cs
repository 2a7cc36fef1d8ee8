/*
 * Runs the play button's matchmaking and a client-side search/found presentation on top of the
 * lobby's matchmaking status. Play starts a search only from Idle and only when the lobby status
 * allows it. Update, called each frame, then holds each presentation state for at least one second
 * of accumulated frame time before moving on, playing the found sound and finally loading the
 * multiplayer game.
 */
using Client.Lobby;
using Client.Lobby.CustomNetworking;
using Client.Network;
using Client.Network.Lobby;
using UnityEngine;

namespace Client.MainMenu.UI
{
	internal class MatchMaking
	{
		private readonly MainMenuManager mainMenuManager;

		private float stateTime = 0f;
		/// <summary>
		/// Presentation state; stateTime counts seconds since it last changed.
		/// </summary>
		private FakeState fakeState = FakeState.Idle;

		public FakeState State => fakeState;
		public bool MatchMakingAllowed { get; private set; }

		public enum FakeState
		{
			Idle,
			Search,
			Found
		}

		internal MatchMaking(MainMenuManager mainMenuManager)
		{
			this.mainMenuManager = mainMenuManager;
			// Runs once so MatchMakingAllowed reflects the current status straight away.
			Update();
		}

		internal void Update()
		{
			// Cleared every frame and set again only while the status is MatchFound, so the search
			// screen sees it true only on those frames.
			MatchSearchingScreen.finishState = false;
			if (mainMenuManager.lobbyNetwork.NetworkStatus != LobbyNetworkStatus.Connected ||
			    !mainMenuManager.lobbyNetwork.IsAuthorized)
			{
				return;
			}

			stateTime += Time.deltaTime;

			MatchMakingStatus mms = mainMenuManager.lobbyNetwork.MatchMakingStatus;
			MatchMakingAllowed = mms == MatchMakingStatus.Failed || mms == MatchMakingStatus.Inactive ||
			                     mms == MatchMakingStatus.MatchNotFound;

			// A failed, inactive or not-found status drops any Search or Found back to Idle.
			if (MatchMakingAllowed)
			{
				fakeState = FakeState.Idle;
			}

			if (mms == MatchMakingStatus.MatchFound)
			{
				MatchSearchingScreen.finishState = true;
				Main.ConnectToGamesparksRT();
				// Example: a match found 0.4 s after Play stays in Search until stateTime reaches
				// 1, then switches to Found and restarts the clock for the one-second wait before
				// loading.
				if (fakeState == FakeState.Search && stateTime >= 1f)
				{
					fakeState = FakeState.Found;
					stateTime = 0;
					mainMenuManager.mainMenuAudioManager.PlayMatchFound();
				}
			}
			if (fakeState == FakeState.Found && stateTime >= 1f)
			{
				Main.LoadGame(Main.GameType.Multiplayer);
			}
		}

		public void Play()
		{
			if (fakeState == FakeState.Idle)
			{
				mainMenuManager.lobbyNetworkManager.ResetReceivedServerState();

				MatchMakingStatus mms = mainMenuManager.lobbyNetwork.MatchMakingStatus;
				if (mms == MatchMakingStatus.Failed || mms == MatchMakingStatus.Inactive ||
				    mms == MatchMakingStatus.MatchNotFound)
				{
					// Players with 0, 1 or 2 played matches get the tutorial match type; from 3
					// on, DeathMatch.
					if (mainMenuManager.lobbyNetwork.PlayedMatchCount < 3) 
						mainMenuManager.lobbyNetwork.StartMatchMaking(MatchTypes.TutorialMatch);
					else
						mainMenuManager.lobbyNetwork.StartMatchMaking("DeathMatch");
					
					stateTime = 0f;
					fakeState = FakeState.Search;

					var analyticsData = new Analytics.AnalyticsData("MatchSearchingStarted");
					mainMenuManager.lobbyNetwork.SendAnalyticsEvent(analyticsData);
				}
			}
		}
	}
}
