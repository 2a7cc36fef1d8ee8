/*
 * Each frame writes the local profile's display name into the header label, or an empty string
 * when the lobby is not connected or not authorized.
 */
using Client.Lobby;
using Client.Network;
using Client.Network.Lobby;
using Client.UI;
using TMPro;
using UnityEngine;

namespace Client.MainMenu.UI
{
	internal class PlayerName
	{
		private readonly MainMenuManager mainMenuManager;
		private readonly ITextMeshProUGUIAdapter playerName;

		internal PlayerName(MainMenuManager mainMenuManager)
		{
			this.mainMenuManager = mainMenuManager;
			// The label is looked up once, so the header path must exist when this object is
			// built.
			playerName = mainMenuManager.canvasTransform.FindChildComponent<ITextMeshProUGUIAdapter>("Head/Content/PlayerName");
		}

		internal void Update()
		{
			if (mainMenuManager.lobbyNetwork.NetworkStatus != LobbyNetworkStatus.Connected ||
			    !mainMenuManager.lobbyNetwork.IsAuthorized)
			{
				playerName.Text = "";
			}
			else
			{
				playerName.Text = mainMenuManager.lobbyNetwork.LocalProfile.displayName;
			}
		}
	}
}
