using System;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// Thrown projectiles.
    /// </summary>
    [Serializable]
    public class GrenadeSettings
    {
        public float maxHeight = 10f;
    }
}
