/*
 * Wraps deserialized character data and finds a character's entry by its type. CharacterInfo is a
 * serializable record of one character's card progress and purchase state.
 */
namespace Client.Lobby
{
    public class CharactersInfo
    {
        private _CharactersInfo charactersInfo;

        public CharactersInfo(_CharactersInfo info)
        {
            this.charactersInfo = info;
        }

        /// <summary>
        /// Scans the entries in order and compares each int type with the enum's numeric value. It
        /// returns the first match, or null when no entry matches.
        /// </summary>
        public CharacterInfo GetCharacterInfo(Client.Game.CharacterType type)
        {
            foreach (var item in charactersInfo.data)
            {
                if(item.type == (int)type)
                {
                    return item;
                }
            }

            return null; 
        }
    }

    [System.Serializable]
    public class CharacterInfo
    {
        public int type;
        public int needCards;
        public int cardsCount;
        public bool isBought;
        public float cardCost;
        public Client.Network.Lobby.CharacterTypeInfo typeInfo;
    }
}
