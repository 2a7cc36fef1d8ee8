using Client.Game;
using Client.Game.Items;
using Client.Lobby.CharCustomization;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.CharacterCustomization
{
    /// <summary>
    /// The place on the match search screen for the skin the chosen character will wear in the
    /// match: the character's and the skin's names, and the icons of the skills the skin gives.
    /// </summary>
    public class SkinInfo : MonoBehaviour
    {
        public void SetSkinData(SkinItemData skinItemData, CharacterType characterType)
        {
            transform.Find<ITextMeshProUGUIAdapter>("CharacterName").Text = LocalizationManager.GetLocalizedValue("charName" + characterType);
            transform.Find<ITextMeshProUGUIAdapter>("SkinName").Text = LocalizationManager.GetLocalizedValue("className" + skinItemData.name);
            Transform skills = transform.Find("Skills");
            for (int i = 0; i < skills.childCount; i++)
            {
                Transform skill = skills.GetChild(i);
                skill.gameObject.SetActive(i < skinItemData.skills.Length);
                if (i < skinItemData.skills.Length)
                    skill.GetComponent<Image>().sprite = ItemsSpritesLoader.DownloadSprite(skinItemData.skills[i].name, skinItemData.skills[i].slot);
            }
        }
    }
}
