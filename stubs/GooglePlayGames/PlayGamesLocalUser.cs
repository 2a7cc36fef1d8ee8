// Stand-in for the Google Play Games plugin's local user: nobody is signed in here, so the id is
// empty.
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesLocalUser : ILocalUser
    {
        public string id
        {
            get { return ""; }
        }
    }
}
