using Client.Game;
using Client.Lobby.CharCustomization;
using UnityEngine;

namespace Client.MainMenu.UI.CharacterCustomization
{
    /// <summary>
    /// The place on the match search screen for the skin the chosen character will wear in the
    /// match. No skin picture ships, so SetSkinData has nothing to show.
    /// </summary>
    public class SkinInfo : MonoBehaviour
    {
        public void SetSkinData(SkinItemData skinItemData, CharacterType characterType)
        {
        }
    }
}
