using UnityEngine;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// A player spawn point of the map, in the zone the player picks on the map button.
    /// </summary>
    public class SpawnPoint : MonoBehaviour
    {
        public int zoneId;
    }
}
