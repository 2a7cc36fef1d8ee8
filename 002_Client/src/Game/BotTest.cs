using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// A bot placed in the balance test scene: the game spawns a bot of the character type with
    /// the weapon (an item id; -1 for the knife only) where the object stands.
    /// </summary>
    public class BotTest : MonoBehaviour
    {
        public CharacterType characterType;
        public int weaponId = -1;
    }
}
