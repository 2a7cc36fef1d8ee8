using System;
using Client.Game;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// The finishing animations: one for each killer character type and weapon, and the
    /// universal ones used where there is no room for a unique one. index picks among the
    /// animations of the same kind.
    /// </summary>
    [Serializable]
    public class FinishingAnimSettings
    {
        public Settings.FinishingAnimParams[] animations = new Settings.FinishingAnimParams[0];
        public Settings.FinishingAnimParams[] universalAnimations = new Settings.FinishingAnimParams[0];

        public Settings.FinishingAnimParams GetParams(CharacterType characterType, FinishingAnimWeapon weapon, int index)
        {
            int found = 0;
            foreach (Settings.FinishingAnimParams anim in animations)
            {
                if (anim.characterType == characterType && anim.weapon == weapon && found++ == index)
                {
                    return anim;
                }
            }

            return GetUniversalAnimParams(index);
        }

        public Settings.FinishingAnimParams GetUniversalAnimParams(int index)
        {
            if (universalAnimations.Length == 0)
            {
                return new Settings.FinishingAnimParams();
            }

            return universalAnimations[Math.Min(Math.Max(index, 0), universalAnimations.Length - 1)];
        }
    }
}
