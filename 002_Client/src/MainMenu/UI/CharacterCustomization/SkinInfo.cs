using Client.Game;
using Client.Lobby.CharCustomization;
using UnityEngine;

namespace Client.MainMenu.UI.CharacterCustomization
{
    /// <summary>
    /// Shows which skin the chosen character will wear in the match.
    /// </summary>
    public class SkinInfo : MonoBehaviour
    {
        private SkinItemData skinData;
        private CharacterType characterType;

        public void SetSkinData(SkinItemData skinItemData, CharacterType characterType)
        {
            skinData = skinItemData;
            this.characterType = characterType;
        }
    }
}
