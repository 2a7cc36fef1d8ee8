using UnityEngine;

namespace Client.MonoBehaviours
{
	/// <summary>
	/// Keeps the audio source for the sounds that belong to no scene; it lives across scene loads
	/// and plays through Main's sound effect mixer group.
	/// </summary>
	public static class GeneralAudioManager
	{
		private static AudioSource audioSource;

		public static void Init()
		{
			if (audioSource != null)
			{
				return;
			}

			var gameObject = new GameObject("GeneralAudioManager");
			Object.DontDestroyOnLoad(gameObject);
			audioSource = gameObject.AddComponent<AudioSource>();
			audioSource.outputAudioMixerGroup = Main.SoundEffectAudioMixerGroup;
		}
	}
}
