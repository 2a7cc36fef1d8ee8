using Client.Network.Lobby.Skills;
using Client.UI;
using UnityEngine;

namespace Client.MainMenu.UI.PassiveSkills
{
    /// <summary>
    /// One skill of the passive skills inventory: the skill slot it carries, with the skill's name
    /// and description beside it. A click reports the skill; the inventory picks the slot.
    /// </summary>
    [RequireComponent(typeof(SkillSlot))]
    class InventorySkillSlot : MonoBehaviour
    {
        private SkillSlot skillSlot;
        private ITextMeshProUGUIAdapter nameLabel;
        private ITextMeshProUGUIAdapter descriptionLabel;

        public event SkillSlotAction OnClick;

        public void SetSkill(Skill skill)
        {
            skillSlot.SetSkill(skill);
            nameLabel.Text = LocalizationManager.GetLocalizedValue("skillName" + skill.Name);
            descriptionLabel.Text = LocalizationManager.GetLocalizedValue("skillDesc" + skill.Name);
        }

        public void SetInteractable(bool interactable)
        {
            skillSlot.Interactable = interactable;
        }

        private void Awake()
        {
            skillSlot = GetComponent<SkillSlot>();
            nameLabel = transform.Find<ITextMeshProUGUIAdapter>("NameText");
            descriptionLabel = transform.Find<ITextMeshProUGUIAdapter>("DescriptionText");
            skillSlot.OnClick += (skill, slot) => OnClick?.Invoke(skill, slot);
        }

        private void OnDestroy()
        {
            OnClick = null;
        }
    }
}
