using UnityEngine;
using UnityEngine.UI;

namespace Client.UI
{
	/// <summary>
	/// Shows a sprite in the Image on its object; a null sprite hides the image.
	/// </summary>
	[RequireComponent(typeof(Image))]
	public class SpriteIcon : MonoBehaviour
	{
		public void SetSprite(Sprite sprite)
		{
			var image = GetComponent<Image>();
			image.sprite = sprite;
			image.enabled = sprite != null;
		}
	}
}
