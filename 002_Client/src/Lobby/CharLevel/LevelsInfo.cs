using System;

namespace Client.Lobby.CharLevel {
    /// <summary>
    /// The level table as the server sends it, ordered by level from 1. A level's
    /// expRequirement is the total experience that reaches it.
    /// </summary>
    [Serializable]
    public class LevelsInfo {
        public LevelInfo[] levels = new LevelInfo[0];

        public int MaxLevel {
            get { return levels.Length; }
        }

        /// <summary>
        /// Levels count from 1; a level outside the table throws.
        /// </summary>
        public LevelInfo GetLevelInfo(int level) {
            if (level < 1 || level > levels.Length)
                throw new ArgumentOutOfRangeException("level", level, "No such level");
            return levels[level - 1];
        }

        /// <summary>
        /// The highest level whose requirement the experience reaches; the first level when it
        /// reaches none.
        /// </summary>
        public LevelInfo GetLevelByExp(int exp) {
            int index = 0;
            for (int i = 1; i < levels.Length; i++) {
                if (exp >= levels[i].expRequirement)
                    index = i;
            }
            return levels[index];
        }
    }
}
