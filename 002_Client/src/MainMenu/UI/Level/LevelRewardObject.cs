/*
 * Shows one reward icon with its quantity and a bought marker. LevelCard pools these icons and
 * calls Set again for each reward it lists.
 */
using Client.UI;
using GameClient.UI.MainMenu;
using UnityEngine;

namespace Client.MainMenu.UI.Level
{
    public class LevelRewardObject : MonoBehaviour
    {
        [SerializeField] private DownloadableIcon icon;
        [SerializeField] private GameObject countLabelObj;
        [SerializeField] private GameObject boughtObj;

        private ITextMeshProUGUIAdapter countLabel;

        private const string spritesPath = "UI/VGoods/";
        
        public void Set(string rewardName, int count, bool isBought)
        {
            if (countLabel == null)
            {
                FindLabels();
            }
            icon.DownloadIcon(spritesPath + rewardName);
            // A quantity of 1 or less shows no number.
            countLabel.Text = count > 1 ? count.ToString() : string.Empty;
            // An owned reward is tinted grey and marked as bought; otherwise the tint is reset to
            // white.
            icon.Color = isBought ? Color.gray : Color.white;
            boughtObj.SetActive(isBought);
        }

        private void FindLabels()
        {
            countLabel = countLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
        }
    }
}
