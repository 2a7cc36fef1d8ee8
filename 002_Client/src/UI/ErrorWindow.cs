using UnityEngine;
using UnityEngine.UI;

namespace Client.UI
{
	/// <summary>
	/// Shows an unhandled exception. From ShowError until its close button is pressed Enabled is
	/// true, and Main's state machine pauses; without the window's prefab it stays paused.
	/// </summary>
	public class ErrorWindow : MonoBehaviour
	{
		private const string prefabPath = "Prefabs/UI/ErrorWindow";

		[SerializeField] private Text messageText;
		[SerializeField] private Button closeButton;

		private static ErrorWindow instance;

		public static bool Enabled { get; private set; }

		public static void ShowError(string message, string stackTrace)
		{
			Enabled = true;
			if (instance == null)
			{
				var prefab = Resources.Load<GameObject>(prefabPath);
				if (prefab == null)
				{
					Debug.LogWarning("Error window prefab not found: " + prefabPath);
					return;
				}
				instance = Instantiate(prefab).GetComponent<ErrorWindow>();
				DontDestroyOnLoad(instance.gameObject);
				instance.closeButton.onClick.AddListener(Close);
			}
			instance.messageText.text = message + "\n" + stackTrace;
			instance.gameObject.SetActive(true);
		}

		private static void Close()
		{
			Enabled = false;
			instance.gameObject.SetActive(false);
		}
	}
}
