/*
 * Builds the main-menu play button from a prefab under the canvas and attaches the supplied click
 * handler. The button is clickable only while the lobby network is connected and authorized, and
 * that is re-checked on every Update call.
 */
using Client.Network.Lobby;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Client.MainMenu.UI
{
	internal class PlayButton : MenuView
	{
		internal PlayButton(MainMenuManager mainMenuManager, UnityAction onClick) : base(mainMenuManager.canvasTransform, "Prefabs/UI/MainMenu/PlayButton")
		{
			this.mainMenuManager = mainMenuManager;

			GameObject buttonObject = mainMenuManager.canvasTransform.Find("PlayButton").gameObject;
			button = Transform.GetComponent<Button>();
			button.onClick.AddListener(onClick);
			// Starts non-interactable; the first Update call sets the real state.
			button.interactable = false;

			Transform.GetComponent<CanvasGroup>().alpha = 1.0f;
		}

		internal void Update()
		{
			button.interactable = mainMenuManager.lobbyNetwork.NetworkStatus == LobbyNetworkStatus.Connected && mainMenuManager.lobbyNetwork.IsAuthorized;
		}

		public override void Show()
		{
			// The guard makes repeated Show or Hide calls no-ops.
			if (enabled)
				return;

			Transform.gameObject.SetActive(true);
			enabled = true;
		}

		public override void Hide()
		{
			if (!enabled)
				return;

			Transform.gameObject.SetActive(false);
			enabled = false;
		}

		private readonly MainMenuManager mainMenuManager;
		private readonly Button button;
	}
}
