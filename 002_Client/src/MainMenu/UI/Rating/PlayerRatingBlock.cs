using System;
using Client.UI;
using GameClient.UI.MainMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.Rating
{
    /// <summary>
    /// The rating block of the menu's head: the icon of the player's league and the score. Its lock
    /// object covers it until the rating is open to the player.
    /// </summary>
    public class PlayerRatingBlock : MonoBehaviour
    {
        public GameObject lockObject;

        private LeagueIcon leagueIcon;
        private ITextMeshProUGUIAdapter scoreLabel;

        public event Action OnClick;

        public void Set(int rankNum, int leagueNum, int score)
        {
            leagueIcon.Show();
            leagueIcon.LoadIcon(rankNum, leagueNum, true);
            scoreLabel.Text = score.ToString();
        }

        private void Awake()
        {
            if (lockObject == null)
                lockObject = transform.Find("Lock").gameObject;
            leagueIcon = new LeagueIcon(transform.Find<DownloadableIcon>("LeagueImgFill/Image"), transform.Find<DownloadableIcon>("LeagueBgImgFill/Image"));
            scoreLabel = transform.Find<ITextMeshProUGUIAdapter>("ScoreText");
            GetComponent<Button>().onClick.AddListener(() => OnClick?.Invoke());
        }
    }
}
