using System;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// How much damage bots deal, from the start of the match to its end.
    /// </summary>
    [Serializable]
    public class BotSettings
    {
        public float botDamageMultiplierMin = 0.5f;
        public float botDamageMultiplierMax = 1f;
    }
}
