namespace GameClient.UI.MainMenu
{
	/// <summary>
	/// A league badge of two icons: the league icon, chosen by rank and league, and the background,
	/// chosen by rank.
	/// </summary>
	public class LeagueIcon
	{
		private const string iconsPath = "Sprites/Leagues/";

		private readonly DownloadableIcon icon;
		private readonly DownloadableIcon background;

		public LeagueIcon(DownloadableIcon icon, DownloadableIcon background)
		{
			this.icon = icon;
			this.background = background;
		}

		/// <summary>
		/// Loads Sprites/Leagues/Rank{rank}/League{league} and Sprites/Leagues/Rank{rank}/Background.
		/// With withBackground false the background is left as it is.
		/// </summary>
		public void LoadIcon(int rankNum, int leagueNum, bool withBackground)
		{
			if (icon)
				icon.DownloadIcon(iconsPath + "Rank" + rankNum + "/League" + leagueNum);
			if (withBackground && background)
				background.DownloadIcon(iconsPath + "Rank" + rankNum + "/Background");
		}

		public void Show()
		{
			SetActive(true);
		}

		public void Hide()
		{
			SetActive(false);
		}

		private void SetActive(bool value)
		{
			if (icon)
				icon.gameObject.SetActive(value);
			if (background)
				background.gameObject.SetActive(value);
		}
	}
}
