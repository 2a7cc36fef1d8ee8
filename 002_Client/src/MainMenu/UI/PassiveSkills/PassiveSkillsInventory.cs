/*
 * Lists every passive skill as a row in a scrolling grid, reusing row objects through a pool
 * across calls to Init. Row clicks are raised again as OnSlotClick with TargetSlot, the equip slot
 * the view set before opening, and not with anything about the row. Show and Hide toggle the
 * object and report the change through OnSetActive.
 */
using Client.Network.Lobby.Skills;
using Client.UI;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.PassiveSkills
{
    public delegate void SkillSlotAction(Skill skill, int slot);

    class PassiveSkillsInventory : MonoBehaviour
    {
        public event SkillSlotAction OnSlotClick;

        public int TargetSlot { get; set; }

        [SerializeField]
        private InventorySkillSlot skillSlotPrefab;
        [SerializeField]
        private VerticalLayout slotsGrid;
        [SerializeField]
        private Button closeButton;
        [SerializeField]
        private ScrollRect scrollRect;

        private Queue<InventorySkillSlot> unusedSkillsPool = new Queue<InventorySkillSlot>();
        private List<InventorySkillSlot> slots = new List<InventorySkillSlot>();
        private bool inited = false;
        private ITextMeshProUGUIAdapter equippedCountLabel;

        // видим только пассивные скиллы
        public void Init(int slotsCount, int emptySlotsCount)
        {
            if (!inited)
                Init();

            // Releases rows beyond the skill count from the previous call; the rows kept are
            // reused by index below.
            Clear(SkillSystem.passiveSkills.Count);

            int index = 0;
            bool active = emptySlotsCount > 0;

            foreach (var skl in SkillSystem.passiveSkills)
            {
                var skill = skl.Value;

                InventorySkillSlot slot;
                if (slots.Count > index)
                    slot = slots[index];
                else
                    slot = GetSlot();

                // With no empty slot left, rows stay clickable only for equipped or unowned
                // skills.
                slot.SetInteractable(active || skill.isEquipped || skill.count == 0);
                slot.SetSkill(skill);
                index++;
            }

            slotsGrid.Rebuild();

            // кол-во одетых скиллов
            int currentCount = slotsCount - emptySlotsCount;
            // Example: 4 slots with 1 empty reads 3 / 4.
            equippedCountLabel.Text = string.Format("{0} / {1}", currentCount.ToString(), slotsCount.ToString());
        }

        public event Action<bool> OnSetActive;

        public void Show()
        {
            if (gameObject.activeSelf)
                return;

            gameObject.SetActive(true);
            OnSetActive?.Invoke(true);
        }

        public void Hide()
        {
            if (!gameObject.activeSelf)
                return;

            gameObject.SetActive(false);
            OnSetActive(false);
        }

        private InventorySkillSlot GetSlot()
        {
            InventorySkillSlot res;
            if (unusedSkillsPool.Count > 0)
            {
                res = unusedSkillsPool.Dequeue();
                res.transform.SetParent(slotsGrid.transform, false);
            }
            else
            {
                res = Instantiate(skillSlotPrefab, slotsGrid.transform, false);
                // Only new rows subscribe, and pooled rows keep their handler, so each row
                // forwards a click once.
                res.OnClick += (skill, slot) => OnSlotClick(skill, TargetSlot);
            }

            res.SetInteractable(true);
            res.gameObject.SetActive(true);
            // Appended at the end, which lines up with index in Init because Clear trimmed the
            // list and rows are taken in order.
            slots.Add(res);

            return res;
        }

        private void Clear(int startIndex)
        {
            while (startIndex < slots.Count)
            {
                var slot = slots[startIndex];
                slot.gameObject.SetActive(false);
                // Parented outside the grid while pooled; GetSlot moves the row back when reused.
                slot.transform.SetParent(slotsGrid.transform.parent, false);
                unusedSkillsPool.Enqueue(slot);
                slots.RemoveAt(startIndex);
            }
        }

        private void Init()
        {
            inited = true;
            equippedCountLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("Background/EquippedCountText");
            closeButton.onClick.AddListener(() => Hide());
        }

        private void OnDestroy()
        {
            OnSlotClick = null;
        }
    }
}
