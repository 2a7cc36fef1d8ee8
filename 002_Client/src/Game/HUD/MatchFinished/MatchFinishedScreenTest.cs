/*
 * Drives a MatchFinishedScreen by hand from inspector values. Each frame it updates the screen and
 * then polls two keys. One key shows the win, lose or suicide message chosen by type. The other
 * key builds a match result and a fixed three-rank rating table and passes both to the screen.
 */
using Client.Lobby;
using UnityEngine;
using UnityEngine.UI;
using Client.UI;

namespace Client.Game.HUD.MatchFinished
{
    public class MatchFinishedScreenTest : MonoBehaviour
    {
        /// <summary>
        /// These values are read when a key is pressed, so edits made in play mode take effect on
        /// the next press.
        /// </summary>
        public string killerName = "Hello world";
        public int place = 2;
        public int lifeTime = 123;
        public int killsCount = 4;
        public int receivedRating = 45;

        public int playerRating = 45;
        public bool isRatingAccessed = true;

        [Header("Test params")]
        public MessageType type;
        public enum MessageType
        {
            Win,
            Lose,
            Suicide
        }

        public KeyCode showMessageKeyCode = KeyCode.Q;
        public KeyCode setMatchResultKeyCode = KeyCode.W;

        /// <summary>
        /// Three ranks of three leagues each, with contiguous point ranges such as 50–400, 401–800
        /// and 801–1600 for rank 0. The same instance is reused on every press, and only its score
        /// is rewritten.
        /// </summary>
        RatingSystemInfo ratingSystemInfo = new RatingSystemInfo()
        {
            ranksInfo = new RankInfo[]
            {
                new RankInfo()
                {
                    leagues = new LeagueInfo[]
                    {
                        new LeagueInfo(){ minPoints = 50, maxPoints = 400 },
                        new LeagueInfo(){ minPoints = 401, maxPoints = 800 },
                        new LeagueInfo(){ minPoints = 801, maxPoints = 1600 }
                    }
                },
                new RankInfo()
                {
                    leagues = new LeagueInfo[]
                    {
                        new LeagueInfo(){minPoints = 1601, maxPoints = 3200 },
                        new LeagueInfo(){minPoints = 3201, maxPoints = 6400 },
                        new LeagueInfo(){minPoints = 6401, maxPoints = 12800 }
                    }
                },
                new RankInfo()
                {
                    leagues = new LeagueInfo[]
                    {
                        new LeagueInfo(){minPoints = 12801, maxPoints = 25600 },
                        new LeagueInfo(){minPoints = 25601, maxPoints = 51200 },
                        new LeagueInfo(){minPoints = 51201, maxPoints = -1 }
                    }
                }
            }
        };

        MatchFinishedScreen screen;
        /// <summary>
        /// Localization is initialized before the screen is created. The screen is a plain object,
        /// so it only advances when this component's Update calls it.
        /// </summary>
        void Awake()
        {
            LocalizationManager.Init();
            screen = new MatchFinishedScreen();
        }

        void Update()
        {
            // The screen updates before input is read, so a message triggered in this frame gets
            // its first screen Update on the next frame.
            screen.Update();
            UpdateInput();
        }

        void UpdateInput()
        {
            if(Input.GetKeyDown(showMessageKeyCode))
            {
                switch(type)
                {
                    case MessageType.Win:
                        screen.ShowWinMessage();
                    break;

                    case MessageType.Lose:
                        screen.ShowLoseMessage(killerName, place);
                    break;

                    case MessageType.Suicide:
                        screen.ShowSuicideMessage(place);
                    break;
                }
            }

            if(Input.GetKeyDown(setMatchResultKeyCode))
            {
                // playerRating becomes the table's score on every press, so changing it between
                // presses changes the rating the screen is given.
                ratingSystemInfo.score = playerRating;

                // The reward lists three currencies whose quantities copy lifeTime, killsCount and
                // place, so the reward display can be checked against the stat values.
                var matchResultInfo = new MatchResultInfo()
                {
                    lifeTime = lifeTime,
                    killsCount = killsCount,
                    place = place,
                    receivedRating = receivedRating,
                    reward = new RewardInfo()
                    {
                        currencies = new RewardInfo.VirtualGood[]
                        {
                            new RewardInfo.VirtualGood() { quantity = lifeTime, comment = "lifeTime" },
                            new RewardInfo.VirtualGood() { quantity = killsCount, comment = "kills" },
                            new RewardInfo.VirtualGood() { quantity = place, comment = "top1" }
                        }
                    }
                };
                screen.SetMatchResultInfo(matchResultInfo, ratingSystemInfo, isRatingAccessed);
            }

        }

    }
}
