using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.MainMenu
{
	/// <summary>
	/// An Image whose sprite is loaded by its Resources path. A path with no sprite logs a warning
	/// and clears the image.
	/// </summary>
	[RequireComponent(typeof(Image))]
	public class DownloadableIcon : MonoBehaviour
	{
		private Image image;

		private Image Image
		{
			get
			{
				if (image == null)
					image = GetComponent<Image>();
				return image;
			}
		}

		public Color Color
		{
			get { return Image.color; }
			set { Image.color = value; }
		}

		public bool Enabled
		{
			get { return Image.enabled; }
			set { Image.enabled = value; }
		}

		public void DownloadIcon(string path)
		{
			var sprite = Resources.Load<Sprite>(path);
			if (sprite == null)
				Debug.LogWarning("Can not find sprite at path: " + path);
			Image.sprite = sprite;
		}
	}
}
