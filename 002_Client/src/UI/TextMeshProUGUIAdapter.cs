/*
 * Forwards each property of the adapter to the TextMeshProUGUI on the same object. The component
 * is fetched once on first use and cached. RequireComponent keeps that component present, so the
 * lookup finds it.
 */
using TMPro;
using UnityEngine;

namespace Client.UI
{
	/// <summary>
	/// ITextMeshProUGUIAdapter over the TextMeshProUGUI on the same object.
	/// </summary>
	[RequireComponent(typeof(TextMeshProUGUI))]
	public class TextMeshProUGUIAdapter : MonoBehaviour, ITextMeshProUGUIAdapter
	{
		private TextMeshProUGUI textMesh;

		private TextMeshProUGUI TextMesh
		{
			get
			{
				// Unity's == also treats a destroyed component as null, so a destroyed text is
				// looked up again.
				if (textMesh == null)
					textMesh = GetComponent<TextMeshProUGUI>();
				return textMesh;
			}
		}

		public bool Enabled
		{
			get { return TextMesh.enabled; }
			set { TextMesh.enabled = value; }
		}

		public GameObject GameObject
		{
			get { return gameObject; }
		}

		public RectTransform RectTransform
		{
			get { return TextMesh.rectTransform; }
		}

		public string Text
		{
			get { return TextMesh.text; }
			set { TextMesh.text = value; }
		}

		/// <summary>
		/// Alignment is write-only. Any value other than Left, Center or Right leaves the current
		/// alignment unchanged.
		/// </summary>
		public TextAlignment Alignment
		{
			set
			{
				switch (value)
				{
					case TextAlignment.Left:
						TextMesh.alignment = TextAlignmentOptions.Left;
						break;
					case TextAlignment.Center:
						TextMesh.alignment = TextAlignmentOptions.Center;
						break;
					case TextAlignment.Right:
						TextMesh.alignment = TextAlignmentOptions.Right;
						break;
				}
			}
		}

		public Color Color
		{
			get { return TextMesh.color; }
			set { TextMesh.color = value; }
		}

		public Vector4 Margin
		{
			get { return TextMesh.margin; }
			set { TextMesh.margin = value; }
		}

		/// <summary>
		/// TextMeshFontStyles flags, the same bits as the text's own styles.
		/// </summary>
		public int FontStyles
		{
			get { return (int)TextMesh.fontStyle; }
			// The int is cast straight to TMPro.FontStyles, so every bit passes through unchecked.
			set { TextMesh.fontStyle = (TMPro.FontStyles)value; }
		}

		public float FontSize
		{
			get { return TextMesh.fontSize; }
			set { TextMesh.fontSize = value; }
		}

		/// <summary>
		/// The size the text needs.
		/// </summary>
		public Vector2 GetSize()
		{
			// This is the text's preferred width and height for its current content and settings.
			return TextMesh.GetPreferredValues();
		}
	}
}
