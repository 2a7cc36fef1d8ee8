using System;
using System.Collections.Generic;
using Client.Lobby;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.Rating
{
    /// <summary>
    /// The rating screen: the player's league bar, the map of every league and one positions tab
    /// per rank. Each time the screen opens, the bar fills from empty up to the player's score.
    /// </summary>
    internal class RatingWindow : MenuView
    {
        /// <summary>
        /// The bar's fill per second, as a fraction of the whole bar.
        /// </summary>
        private const float barFillSpeed = 1f;

        private readonly LeaguesBar leaguesBar;
        private readonly LeagueIcons leagueIcons;
        private readonly GameObject ratingMap;
        private readonly GameObject positions;
        private float barTarget;

        public event Action OnBackButton;
        public event Action<Rank> OnPositionsScreenEnabled;
        public event Action OnRatingMapEnabled;

        public RatingWindow(Transform parent) : base(parent, "Prefabs/UI/MainMenu/RatingWindow")
        {
            leaguesBar = new LeaguesBar(Transform.Find("LeaguesBar"));
            ratingMap = Transform.Find("RatingMap").gameObject;
            leagueIcons = new LeagueIcons(ratingMap.transform.Find("Leagues"));
            positions = Transform.Find("Positions").gameObject;

            Transform.Find<Button>("BackButton").onClick.AddListener(() => OnBackButton?.Invoke());
            Transform.Find<Button>("Tabs/RatingMap").onClick.AddListener(ShowRatingMap);
            foreach (Rank rank in Enum.GetValues(typeof(Rank)))
            {
                Rank tabRank = rank;
                Transform.Find<Button>("Tabs/" + tabRank).onClick.AddListener(() => ShowPositions(tabRank));
            }
        }

        /// <summary>
        /// A null info (no rating yet) leaves the screen as it was.
        /// </summary>
        public void Init(RatingSystemInfo info)
        {
            if (info == null)
                return;

            leaguesBar.Init(info);
            barTarget = leaguesBar.GetValue();
            leagueIcons.Init(GetLeaguesMinPoints(info), info);
        }

        public override void Show()
        {
            if (IsVisible)
                return;

            base.Show();
            leaguesBar.SetValue(0f);
            ShowRatingMap();
        }

        public void Update()
        {
            if (!IsVisible)
                return;

            float value = leaguesBar.GetValue();
            if (value != barTarget)
                leaguesBar.SetValue(Mathf.MoveTowards(value, barTarget, Time.deltaTime * barFillSpeed));
        }

        private void ShowRatingMap()
        {
            ratingMap.SetActive(true);
            positions.SetActive(false);
            OnRatingMapEnabled?.Invoke();
        }

        private void ShowPositions(Rank rank)
        {
            ratingMap.SetActive(false);
            positions.SetActive(true);
            OnPositionsScreenEnabled?.Invoke(rank);
        }

        /// <summary>
        /// The lowest points of every league, lowest league first, so that each icon of the map
        /// shows its own league.
        /// </summary>
        private static int[] GetLeaguesMinPoints(RatingSystemInfo info)
        {
            var points = new List<int>();
            foreach (var rank in info.ranksInfo)
            {
                foreach (var league in rank.leagues)
                    points.Add(league.minPoints);
            }
            return points.ToArray();
        }
    }
}
