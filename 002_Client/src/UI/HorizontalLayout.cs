using UnityEngine;

namespace Client.UI
{
	/// <summary>
	/// Lays the active children out in a row from the left edge, Spacing apart, when Rebuild is
	/// called, and sets its own width to the row's width.
	/// </summary>
	public class HorizontalLayout : MonoBehaviour
	{
		[SerializeField] private float spacing;

		public float Spacing
		{
			get { return spacing; }
			set { spacing = value; }
		}

		public void Rebuild()
		{
			var x = 0f;
			var placed = 0;
			foreach (Transform child in transform)
			{
				var rect = child as RectTransform;
				if (rect == null || !child.gameObject.activeSelf)
					continue;
				if (placed > 0)
					x += spacing;
				rect.anchorMin = new Vector2(0f, 0.5f);
				rect.anchorMax = new Vector2(0f, 0.5f);
				rect.pivot = new Vector2(0f, 0.5f);
				rect.anchoredPosition = new Vector2(x, 0f);
				x += rect.rect.width;
				placed++;
			}
			var own = transform as RectTransform;
			if (own != null)
				own.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, x);
		}
	}
}
