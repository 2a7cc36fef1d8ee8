/*
 * Shows one skill in a slot: an icon loaded by the skill's name, the owned count, an equipped
 * marker, a usable marker for owned unequipped skills, and an empty marker when there is no skill.
 * A button click raises OnClick with the current skill and SlotNum. Icon tint is left to a
 * swappable color strategy, which is given the skill and whether the button is interactable.
 */
using Client.Network.Lobby.Skills;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.PassiveSkills
{
    class SkillSlot : MonoBehaviour
    {
        [SerializeField]
        private GameClient.UI.MainMenu.DownloadableIcon icon;
        [SerializeField]
        private Client.UI.ITextMeshProUGUIAdapter countLabel;
        [SerializeField]
        private Image choosedImage;
        [SerializeField]
        private Button button;
        [SerializeField]
        private GameObject canUseObj;
        [SerializeField]
        private GameObject emptyObj;
        [SerializeField]
        private GameObject counterBg;

        private const string iconsPath = "Sprites/Items/Consumables/";

        public Skill CurrentSkill { get; private set; }

        public int SlotNum { get; set; }

        public event SkillSlotAction OnClick;

        public bool Interactable
        {
            get
            {
                return button.interactable;
            }
            set
            {
                button.interactable = value;
                // Retints the icon, since the strategy receives the interactable state.
                SetIconColor();
            }
        }

        private IconColorStrategy iconColorStrategy = new DefaultIconColorStrategy();

        public void SetIconColorStrategy(IconColorStrategy strategy)
	    {
            // Null keeps the current strategy.
            if (strategy == null)
                return;

            iconColorStrategy = strategy;
        }

        public void SetSkill(Skill skill)
        {

            if (emptyObj)
                emptyObj.gameObject.SetActive(skill == null);

            if (choosedImage != null)
                choosedImage.gameObject.SetActive(skill != null && skill.isEquipped);

            if (counterBg)
		        counterBg.gameObject.SetActive(skill != null);

            // CurrentSkill is cleared here, so a slot set to null reports no skill on click.
            if (skill == null)
            {
                CurrentSkill = null;
                icon.Color = Color.clear;
                SetCountLabel(string.Empty);
                return;
            }

            CurrentSkill = skill;
            // The icon path is the fixed folder plus the skill's Name.
            icon.DownloadIcon(iconsPath + skill.Name);
            SetCountLabel(skill.count.ToString());
            SetIconColor();
            if (canUseObj)
                canUseObj.SetActive(skill.count > 0 && !skill.isEquipped);
        }

        private void Init()
        {
            // Runs on the first SetCountLabel, so the button raises OnClick only after SetSkill
            // has run once; countLabel is then looked up from the CountText child, replacing the
            // serialized reference.
            inited = true;
            button.onClick.AddListener(() => OnClick?.Invoke(CurrentSkill, SlotNum));
            countLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("CountText");
        }

        private void OnDestroy()
        {
            OnClick = null;
        }

        private bool inited = false;

        private void SetCountLabel(string text)
        {
            if (!inited)
                Init();

            if (countLabel == null)
            {
                Debug.LogWarning("Skill count label doesn't inited!");
                return;
            }

            countLabel.Text = text;
        }

        private void SetIconColor()
        {
            iconColorStrategy.SetIconColor(icon, CurrentSkill, button.interactable);
        }
    }
}
