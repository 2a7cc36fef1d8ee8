/*
 * Shows the player's passive skill slots and fills free ones with suggestions picked at random
 * from passive skills that are neither equipped nor already shown, owned ones first. A slot click
 * either requests equipping an owned skill or opens the inventory. An inventory row click requests
 * a purchase when the skill's count is 0 and equipping otherwise, both reported with the
 * inventory's TargetSlot. SetSkillSet records the skill set and goods versions it last displayed.
 */
using Client.Network.Lobby.Skills;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.PassiveSkills
{
    class PassiveSkillSetView : MonoBehaviour
    {
        /// <summary>
        /// Stays -1 until the first SetSkillSet.
        /// </summary>
        public int SkillSetVersion { get; private set; } = -1;

        public int VGoodsVersion { get; private set; } = -1;

        [SerializeField]
        private Button shopButton;
        [SerializeField]
        private SkillSlot[] skillSlots;
        [SerializeField]
        private PassiveSkillsInventory inventoryView;

        private bool tutorialMode;

        public event SkillSlotAction OnSkillEquipRequest;

        public event SkillSlotAction OnSkillPurchaseRequest;

        public event Action<bool> OnShopSetActive;

        public event Action<bool> OnInventoryViewShow;

        public void SetSkillSet(SkillSet skillSet, int vGoodsVersion, bool tutorialMode)
        {
            SkillSetVersion = skillSet.Version;
            VGoodsVersion = vGoodsVersion;
            this.tutorialMode = tutorialMode;
            // The inventory is rebuilt before suggestions are drawn; which of its rows are
            // clickable depends on whether any slot is empty.
            inventoryView.Init(skillSet.SlotsCount, skillSet.EmptySlotsCount);

            // Suggestions exclude skills each slot shows right now, including the last call's
            // suggestions, which the loop below may keep.
            var randomSkills = GetRandomSkills(skillSet);

            // для новичков - случайные скиллы по слотам
            if (skillSet == null)
            {
                for (int i = 0; i < skillSlots.Length && randomSkills.Count > 0; i++)
                {
                    var skill = randomSkills.Dequeue();
                    skillSlots[i].SetSkill(skill);
                }
            }

            // остальные слоты и если у игрока уже все установлено
            for (int i = 0; i < skillSlots.Length; i++)
            {
                // A skill from the set takes its slot; otherwise the slot gets a suggestion or, if
                // skill stays null, shows as empty.
                var skill = skillSet.GetSkill(i);
                if (skill == null)
                {
                    // если в слот выпал скилл которого нет в скилл сетке, переносим его
                    var rndSkill = skillSlots[i].CurrentSkill;
                    // Keeps the slot's previous suggestion if it is still free and owned, or if
                    // nothing owned is left to suggest. With the queue used up, a slot without
                    // such a suggestion is left empty.
                    if (rndSkill != null && !rndSkill.isEquipped && !skillSet.HasSkill(rndSkill)
                        && (rndSkill.count > 0 || randomSkills.Count == 0 || randomSkills.Peek().count <= 0))
                        skill = rndSkill;
                    else if (randomSkills.Count > 0)
                        skill = randomSkills.Dequeue();
                }

                skillSlots[i].SetSkill(skill);
            }
        }

        public void SetTutorialFrameOn(bool frameOn)
        {
            // The last child is the tutorial frame; every other child is shown only while the
            // frame is off.
            for (int i = 0; i < transform.childCount - 1; i++)
                transform.GetChild(i).gameObject.SetActive(!frameOn);

            transform.GetChild(transform.childCount - 1).gameObject.SetActive(frameOn);
        }

        public void HideInventory()
        {
            inventoryView.Hide();
            OnInventoryViewShow?.Invoke(false);
        }

        private Queue<Skill> GetRandomSkills(SkillSet skillSet)
        {
            // One suggestion per empty slot, or one per slot when there is no skill set.
            int skillsCount = skillSet == null ? skillSlots.Length : skillSet.EmptySlotsCount;
            var result = new Queue<Skill>(skillsCount);

            if (skillsCount == 0)
                return result;

            var withItems = new List<Skill>();
            var withoutItems = new List<Skill>();
            // Without a skill set both pools stay empty, so the queue comes back empty.
            if (skillSet != null)
            {
                foreach (var pair in SkillSystem.passiveSkills)
                {
                    var skill = pair.Value;
                    if (!skill.isEquipped && !GetIsSkillInSlot(skill))
                    {
                        if (skill.count > 0)
                            withItems.Add(skill);
                        else
                            withoutItems.Add(skill);
                    }
                }
            }

            // Draws up to skillsCount distinct skills from a pool in random order, removing each
            // pick so none repeats.
            Action<List<Skill>> randomize = (pool) =>
            {
                for (int i = 0; i < skillsCount && pool.Count > 0; i++)
                {
                    int rnd = UnityEngine.Random.Range(0, pool.Count);
                    result.Enqueue(pool[rnd]);
                    pool.RemoveAt(rnd);
                }
            };

            // Owned skills are drawn first; unowned ones are drawn only when the owned ones ran
            // short.
            randomize(withItems);

            if (result.Count == skillsCount)
                return result;

            randomize(withoutItems);

            return result;
        }

        private void Start()
        {
            InitSkillSlots();
            shopButton.onClick.AddListener(() =>
            {
                // это чтобы не выделять цветом слоты
                inventoryView.TargetSlot = -1;
                OpenInventory();
            });
            inventoryView.OnSlotClick += OnShopSlotClick;
            inventoryView.OnSetActive += (active) => OnShopSetActive?.Invoke(active);
        }

        private void InitSkillSlots()
        {
            for (int i = 0; i < skillSlots.Length; i++)
            {
                var skillSlot = skillSlots[i];
                // Stops at the first unassigned slot, so later slots get no number or handler.
                if (!skillSlot)
			    {
                    Debug.LogError("Skill slot doesn't set!");
                    return;
			    }
                skillSlot.SetIconColorStrategy(new SkillSetIconColorStrategy());
                skillSlot.SlotNum = i;
                skillSlot.OnClick += (skill, slotNum) =>
                {
                    // The clicked slot becomes the inventory's target, so a pick made for an empty
                    // slot is reported against it.
                    inventoryView.TargetSlot = slotNum;

                    // для новичков любое нажатие как в инвентарь
                    if (tutorialMode)
                    {
                        inventoryView.TargetSlot = -1;
                        OpenInventory();
                        return;
                    }

                    if (skill == null)
                    {
                        OpenInventory();
                        return;
                    }

                    // An owned skill is equipped straight away; an unowned one opens the
                    // inventory.
                    if (skill.count > 0)
                        OnSkillEquipRequest?.Invoke(skill, slotNum);
                    else
                        OpenInventory(skill.itemId);
                };
            }
        }

        private void OnShopSlotClick(Skill skill, int slot)
        {
            // slot is the inventory's TargetSlot, -1 when the inventory was opened from the shop
            // button or in tutorial mode.
            if (skill.count == 0)
                OnSkillPurchaseRequest?.Invoke(skill, slot);
            else
                OnSkillEquipRequest?.Invoke(skill, slot);
        }

        private void OpenInventory(int skillId = -1)
        {
            inventoryView.Show();
            OnInventoryViewShow?.Invoke(true);
        }

        /// <summary>
        /// Matches by itemId against what each slot currently shows.
        /// </summary>
        private bool GetIsSkillInSlot(Skill skill)
        {
            foreach (var slot in skillSlots)
                if (slot.CurrentSkill != null && slot.CurrentSkill.itemId == skill.itemId)
                    return true;
            return false;
        }
    }
}
