/*
 * Plain data record for one player in a match. Each instance starts with its own empty active and
 * passive skill sets, so those fields are not null unless replaced.
 */
using Client.Game;
using Client.Network.Lobby.Skills;

namespace Client
{
    public class PlayerInfo
    {
        public int peerId;
        public string name;
        public int kills;
        public int deaths;
        public int lives;
        public int level;
        public CharacterType characterType;
        public string skin;
        public string parachute;
        public SkillSet activeSkillSet = new SkillSet();
        public SkillSet passiveSkillSet = new SkillSet();
    }
}
