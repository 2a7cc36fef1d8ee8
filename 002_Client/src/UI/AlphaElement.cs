using UnityEngine;

namespace Client.UI
{
	/// <summary>
	/// Fades its object in on Show and out on Hide through a CanvasGroup, at fadeSpeed of the full
	/// alpha per second of scaled time. IsHidden is true once the alpha has reached 0.
	/// </summary>
	[RequireComponent(typeof(CanvasGroup))]
	public class AlphaElement : MonoBehaviour
	{
		[SerializeField] private float fadeSpeed = 4f;

		private CanvasGroup canvasGroup;
		private float targetAlpha;

		public bool IsHidden
		{
			get { return Group.alpha == 0f; }
		}

		private CanvasGroup Group
		{
			get
			{
				if (canvasGroup == null)
					canvasGroup = GetComponent<CanvasGroup>();
				return canvasGroup;
			}
		}

		public void Show()
		{
			targetAlpha = 1f;
		}

		public void Hide()
		{
			targetAlpha = 0f;
		}

		private void Awake()
		{
			targetAlpha = Group.alpha;
		}

		private void Update()
		{
			Group.alpha = Mathf.MoveTowards(Group.alpha, targetAlpha, fadeSpeed * Time.deltaTime);
		}
	}
}
