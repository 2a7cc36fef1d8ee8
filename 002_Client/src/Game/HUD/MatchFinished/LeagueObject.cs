/*
 * Shows one league badge. Set picks an icon sprite by rank and league from a two-level inspector
 * table, picks a background sprite by rank alone, and writes a rating requirement into a label.
 * The label component is looked up in Awake, so a Set call made before Awake leaves the label
 * untouched. A missing sprite entry logs a warning and keeps whatever sprite was there before.
 */
using UnityEngine;
using Client.UI;

namespace Client.Game.HUD.MatchFinished
{
    public class LeagueObject : MonoBehaviour
    {
        [SerializeField]
        private LeagueSprites[] leagueIconSprites;

        [SerializeField]
        private Sprite[] leagueIconBgSprites;

        [SerializeField]
        private SpriteIcon iconBg; // BackgroundIcon

        [SerializeField]
        private SpriteIcon icon; // LeagueIcon

        [SerializeField]
        private GameObject ratingLabelObj;

        /// <summary>
        /// One row per rank, where sprites holds that rank's league icons, so icons are indexed as
        /// [rankNum].sprites[leagueNum].
        /// </summary>
        [System.Serializable]
        private struct LeagueSprites
        {
            public Sprite[] sprites;
        }

        // Labels
        private ITextMeshProUGUIAdapter ratingLabel;

        public void Set(int rankNum, int leagueNum, int ratingRequirement)
        {
            SetIconSprite(rankNum, leagueNum);
            SetBgSprite(rankNum);
            SetRatingLabel(ratingRequirement);
        }

        /// <summary>
        /// A negative rank or league hides the icon. Otherwise the icon is made visible before the
        /// table checks, so a missing entry leaves it visible with its old sprite. For example,
        /// rankNum 1 and leagueNum 2 use leagueIconSprites[1].sprites[2].
        /// </summary>
        private void SetIconSprite(int rankNum, int leagueNum)
        {
            if (!icon)
                return;

            if (rankNum < 0 || leagueNum < 0)
            {
                icon.gameObject.SetActive(false);
                return;
            }
            icon.gameObject.SetActive(true);

            if (leagueIconSprites == null)
            {
                Debug.LogWarning("LeagueSprites doesn't set!");
                return;
            }

            if (leagueIconSprites.Length <= rankNum)
            {
                Debug.LogWarning("LeagueSprites for rank " + rankNum + " doesn't set!");
                return;
            }

            if (leagueIconSprites[rankNum].sprites.Length <= leagueNum || leagueIconSprites[rankNum].sprites[leagueNum] == null)
            {
                Debug.LogWarning("LeagueSprites for rank " + rankNum + ", " + leagueNum + " doesn't set!");
                return;
            }

            icon.SetSprite(leagueIconSprites[rankNum].sprites[leagueNum]);
        }

        private void SetBgSprite(int rankNum)
        {
            if (iconBg == null)
                return;

            // Unlike the icon, a negative rank is clamped here, so the background falls back to
            // rank 0's sprite instead of being hidden.
            if (rankNum < 0)
                rankNum = 0;

            if (leagueIconBgSprites == null)
            {
                Debug.LogWarning("LeagueBgIcons doesn't set!");
                return;
            }

            if (leagueIconBgSprites.Length <= rankNum || leagueIconBgSprites[rankNum] == null)
            {
                Debug.LogWarning("LeagueBgSprite for rank " + rankNum + " doesn't set!");
                return;
            }

            if(iconBg)
                iconBg.SetSprite(leagueIconBgSprites[rankNum]);
        }

        private void SetRatingLabel(int ratingRequirement)
        {
            if (ratingLabel == null)
                return;

            // A negative requirement blanks the label: -1 gives an empty string and 800 gives
            // "800".
            ratingLabel.Text = ratingRequirement < 0 ? string.Empty : ratingRequirement.ToString();
        }

        void Awake()
        {
            FindLabels();
        }

        void FindLabels()
        {
            if(ratingLabelObj)
                ratingLabel = ratingLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
        }

    }
}
