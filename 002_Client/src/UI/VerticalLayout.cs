using UnityEngine;

namespace Client.UI
{
	/// <summary>
	/// Lays the active children out in a column from the top edge, Spacing apart, when Rebuild is
	/// called, and sets its own height to the column's height.
	/// </summary>
	public class VerticalLayout : MonoBehaviour
	{
		[SerializeField] private float spacing;

		public float Spacing
		{
			get { return spacing; }
			set { spacing = value; }
		}

		public void Rebuild()
		{
			var y = 0f;
			var placed = 0;
			foreach (Transform child in transform)
			{
				var rect = child as RectTransform;
				if (rect == null || !child.gameObject.activeSelf)
					continue;
				if (placed > 0)
					y += spacing;
				rect.anchorMin = new Vector2(0.5f, 1f);
				rect.anchorMax = new Vector2(0.5f, 1f);
				rect.pivot = new Vector2(0.5f, 1f);
				rect.anchoredPosition = new Vector2(0f, -y);
				y += rect.rect.height;
				placed++;
			}
			var own = transform as RectTransform;
			if (own != null)
				own.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, y);
		}
	}
}
