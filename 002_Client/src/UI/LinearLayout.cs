using UnityEngine;

namespace Client.UI
{
	/// <summary>
	/// Lays the active children out in a line, Spacing apart, when Rebuild is called, and sets its
	/// own length along the line to the line's length: a row from the left edge when Horizontal,
	/// else a column from the top edge.
	/// </summary>
	public abstract class LinearLayout : MonoBehaviour
	{
		[SerializeField] private float spacing;

		public float Spacing
		{
			get { return spacing; }
		}

		protected abstract bool Horizontal { get; }

		public void Rebuild()
		{
			var anchor = Horizontal ? new Vector2(0f, 0.5f) : new Vector2(0.5f, 1f);
			var length = 0f;
			var placed = 0;
			foreach (Transform child in transform)
			{
				var rect = child as RectTransform;
				if (rect == null || !child.gameObject.activeSelf)
					continue;
				if (placed > 0)
					length += spacing;
				rect.anchorMin = anchor;
				rect.anchorMax = anchor;
				rect.pivot = anchor;
				rect.anchoredPosition = Horizontal ? new Vector2(length, 0f) : new Vector2(0f, -length);
				length += Horizontal ? rect.rect.width : rect.rect.height;
				placed++;
			}
			var own = transform as RectTransform;
			if (own != null)
				own.SetSizeWithCurrentAnchors(Horizontal ? RectTransform.Axis.Horizontal : RectTransform.Axis.Vertical, length);
		}
	}
}
