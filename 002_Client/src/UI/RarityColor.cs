using Client.Game.Items;
using UnityEngine;

namespace Client.UI
{
	/// <summary>
	/// Colours that mark an item's rarity: Get for frames and backgrounds, GetForWeaponImage for the
	/// weapon picture, which is tinted halfway toward white so the picture stays readable.
	/// </summary>
	public static class RarityColor
	{
		private static readonly Color32[] colors =
		{
			new Color32(200, 200, 200, 255), // Common
			new Color32(90, 200, 80, 255),   // Uncommon
			new Color32(70, 140, 235, 255),  // Rare
			new Color32(170, 80, 230, 255),  // Epic
			new Color32(245, 170, 40, 255),  // Legendary
			new Color32(235, 70, 60, 255)    // Player
		};

		/// <summary>
		/// A value outside the enum gets white.
		/// </summary>
		public static Color32 Get(Rarity rarity)
		{
			var index = (int)rarity;
			if (index < 0 || index >= colors.Length)
				return new Color32(255, 255, 255, 255);
			return colors[index];
		}

		public static Color GetForWeaponImage(Rarity rarity)
		{
			return Color.Lerp(Get(rarity), Color.white, 0.5f);
		}
	}
}
