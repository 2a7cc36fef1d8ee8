/*
 * Fills two side-by-side text columns for the weekly event info: localized event names and their
 * point weights, one line per entry.
 */
using Client.UI;
using TMPro;
using UnityEngine;

namespace Client.MainMenu.UI.WeeklyEvent
{
	internal class InfoScreen
	{
		private ITextMeshProUGUIAdapter eventNamesText;
		private ITextMeshProUGUIAdapter pointWeightsText;

		public InfoScreen(Transform transform)
		{
			eventNamesText = transform.FindChildComponent<ITextMeshProUGUIAdapter>("EventNamesText");
			pointWeightsText = transform.FindChildComponent<ITextMeshProUGUIAdapter>("PointWeightsText");
		}

		/// <summary>
		/// The arrays are formatted separately, so row i of each column lines up only when both
		/// arrays have the same length and order.
		/// </summary>
		public void Init(string[] leaderboardNames, float[] leaderboardWeights)
		{
			eventNamesText.Text = GetNamesText(leaderboardNames);
			pointWeightsText.Text = GetPointsText(leaderboardWeights);
		}

		private string GetNamesText(string[] leaderboardNames)
		{
			string namesText = string.Empty;
			for (int i = 0; i < leaderboardNames.Length; i++)
			{
				// Each name is localized under its key plus "_WE", e.g. "Kills" looks up
				// "Kills_WE"; every line, the last included, ends in a newline.
				namesText += LocalizationManager.GetLocalizedValue(leaderboardNames[i] + "_WE") + "\n";
			}

			return namesText;
		}

		private string GetPointsText(float[] leaderboardWeights)
		{
			string pointsText = string.Empty;
			string pts = LocalizationManager.GetLocalizedValue("TournamentsInfoPoints");
			for (int i = 0; i < leaderboardWeights.Length; i++)
			{
				// Example: weights 1 and 0.5 give the lines "1" and "0.5"; float.ToString uses the
				// current culture's decimal separator.
				pointsText += string.Format("{0}\n", leaderboardWeights[i].ToString());
			}

			return pointsText;
		}
	}
}
