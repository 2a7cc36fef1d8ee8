/*
 * Drives the in-match HUD strip of consumable, skill and roll buttons built from one prefab, with
 * each button wrapped in a private Slot record. The constructor preloads one sprite per base item
 * and builds every Slot; input callbacks wired in CreateSlot report presses through useConsumable
 * and drops on the dispose area through dispose. Callers fill slots with SetConsumableAmount and
 * SetPassiveConsumable, start timers with SetCooldown and must call Update every frame to redraw
 * cooldowns. A version counter links UpdateVersion, the setters and Clear, so slots not re-stamped
 * since the last UpdateVersion are emptied by Clear.
 */
using Client.Game.Items;
using Client.MonoBehaviours;
using Client.Network.Lobby.Skills;
using Client.UI;
using Client.UI.Concealers;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using Object = UnityEngine.Object;

namespace Client.Game.HUD
{
    internal class Consumables
    {
        /// <summary>
        /// Root of the instantiated HUD prefab; every area and slot below is found by name under
        /// it.
        /// </summary>
        readonly Transform transform;
        /// <summary>
        /// Object toggled off then on in ShowAllSlotsTaken so its enable-time behaviour runs again.
        /// </summary>
        GameObject allSlotsTakenObj;

        /// <summary>
        /// Roll button slot: amount is fixed at 1, so it has its own cooldown but is never hidden
        /// as empty.
        /// </summary>
        Slot rollSlot;
        /// <summary>
        /// One entry per child of "Consumables" and one per child of "Skills", in child order; the
        /// first slot with amount 0 is the one reused for a new item.
        /// </summary>
        Slot[] consumableSlots;
        Slot[] skillSlots;

        /// <summary>
        /// Drop targets shown while dragging; only disposeArea's position is used to detect a
        /// disposal.
        /// </summary>
        Transform cancelArea;
        Transform disposeArea;

        IObjectConcealer concealer;

        /// <summary>
        /// Callbacks are invoked with no null check, so both must be assigned before any press or
        /// disposing release occurs.
        /// </summary>
        internal Action<int> useConsumable;
        internal Action<int> dispose;
        /// <summary>
        /// Set by a hold on a skill slot or a drag onto the dispose area; only a new press of a
        /// Consumables or Drone slot clears it.
        /// </summary>
        internal bool canceled;
        /// <summary>
        /// True while the current drag is over the dispose area; read and reset by the release
        /// callback.
        /// </summary>
        bool disposed;

        /// <summary>
        /// Indexed by base item index; sized by the highest qualifying base index, so lookups must
        /// use a base index and not a variant id.
        /// </summary>
        Sprite[] sprites;

        /// <summary>
        /// Widgets and state of one button; optional children stay null when the prefab slot lacks
        /// them.
        /// </summary>
        class Slot
        {
            public GameObject root;
            public RectTransform rootTransform;

            public int itemId;
            public bool inUse;
            public Image icon;
            public Image iconTop;
            public Image outline;
            public GameObject glow;
            public ITextMeshProUGUIAdapter text;

            /// <summary>
            /// Stack size; 0 marks the slot free, hidden and reusable.
            /// </summary>
            public int amount;

            public Image cooldownImage;
            public ITextMeshProUGUIAdapter cooldownText;
            /// <summary>
            /// Absolute Time.time at which the cooldown ends, not a duration.
            /// </summary>
            public float cooldown;

            public Image bevelImage;
            public Handler handler;
            public ButtonHandler buttonHandler;
            public Animation cooldownAnimation;

            public Image slotTakenImg;

            /// <summary>
            /// Icon tints for the ready and cooling states, set when an item is assigned so skills,
            /// passive skills and plain consumables each get their own colours.
            /// </summary>
            public Color32 readyIconColor;
            public Color32 cooldownIconColor;

            /// <summary>
            /// Copy of Consumables.version taken when the slot was last set; Clear empties slots
            /// whose copy is stale.
            /// </summary>
            public int version;
        }

        /// <summary>
        /// Handler of the last Consumables or Drone slot whose press was accepted.
        /// </summary>
        public Handler CurrentHandler { get; private set; }

        internal bool RollButtonIsEnabled => rollSlot.root.activeSelf;

        /// <summary>
        /// Generation counter for the mark-and-sweep done by UpdateVersion, the setters and Clear.
        /// </summary>
        int version;

        AvatarManager avatarManager;

        internal Consumables(HUDView hud)
        {
            avatarManager = hud.gameManager.AvatarManager;

            var items = Settings.Instance.itemSettings.Items;

            // Walking downward means the first qualifying item met has the largest index, so the
            // sprite array is allocated once at that size.
            for (var baseIndex = items.Length - 1; baseIndex >= 0; baseIndex--)
            {
                var item = items[baseIndex];

                if (item.data.slot == SlotType.Consumables || item.data.slot == SlotType.PassiveConsumables || item.data.slot == SlotType.Drone)
                {
                    // Only base items get a sprite; variants reuse it through their baseItem
                    // index.
                    if (item.baseItem == baseIndex)
                    {
                        if (sprites == null)
                        {
                            sprites = new Sprite[baseIndex + 1];
                        }

                        var name = item.data.name;
                        // The name is cut at the first underscore, so a name like "Mine_Big" loads
                        // the "Mine" sprite; an underscore at index 0 leaves the name whole.
                        var i = name.IndexOf('_');
                        if (i > 0)
                        {
                            name = name.Substring(0, i);
                        }

                        sprites[baseIndex] = Resources.Load<Sprite>("Sprites/Items/Consumables/" + name);
                    }
                }
            }

            var prefab = Resources.Load<Transform>("Prefabs/UI/HUD/Consumables");
            transform = Object.Instantiate(prefab, hud.canvas.transform);
            allSlotsTakenObj = transform.Find("AllSlotsTakenObj").gameObject;

            var consumables = transform.Find("Consumables");
            consumableSlots = new Slot[consumables.childCount];

            for (var i = 0; i < consumableSlots.Length; i++)
            {
                var child = consumables.GetChild(i);
                consumableSlots[i] = CreateSlot(child, hud);
            }

            // Roll slot is built after the consumable slots and then overridden: it starts with
            // amount 1, a permanently shown outline, no count text and alpha 178 ready / 102
            // cooling.
            rollSlot = CreateSlot(transform.Find("RollButton"), hud);
            rollSlot.amount = 1;
            rollSlot.icon.enabled = true;
            rollSlot.icon.color = rollSlot.readyIconColor = new Color32(255, 255, 255, 178);
            rollSlot.cooldownIconColor = new Color32(255, 255, 255, 102);
            rollSlot.icon.sprite = sprites[hud.gameManager.ItemManager.RollItemId];
            rollSlot.outline.gameObject.SetActive(true);
            rollSlot.text.Enabled = false;
            rollSlot.itemId = hud.gameManager.ItemManager.RollItemId;

            var skills = transform.Find("Skills");
            skillSlots = new Slot[skills.childCount];

            for (var i = 0; i < skillSlots.Length; i++)
            {
                var child = skills.GetChild(i);
                skillSlots[i] = CreateSlot(child, hud);
            }

            // The concealer drives Show and Hide by fading and scaling the whole prefab root.
            concealer = new AlphaScaleConcealer(transform.gameObject, true);
            ((AlphaScaleConcealer)concealer).SetUpdater(hud);

            cancelArea = transform.Find("Cancel");
            disposeArea = transform.Find("Dispose");
        }

        internal void SetRollButtonEnabled(bool value)
        {
            rollSlot.root.SetActive(value);
        }

        /// <summary>
        /// Gathers a slot's widgets by child path, resets cooldown visuals and wires the input
        /// callbacks; "SkillCircle" and "Circle" are looked up without a null check, so every slot
        /// prefab must have them.
        /// </summary>
        private Slot CreateSlot(Transform slotTransform, HUDView hud)
        {
            var icon = slotTransform.Find("Icon")?.GetComponent<Image>();
            var iconTop = slotTransform.Find("IconTop")?.GetComponent<Image>();
            var skillCircle = slotTransform.Find("SkillCircle").GetComponent<Image>();
            var skillCircleGlow = slotTransform.Find("SkillCircle/CircleGlow")?.GetComponent<Image>();
            var glow = slotTransform.Find("Glow")?.gameObject;
            var outline = slotTransform.Find("Circle").GetComponent<Image>();

            var cooldownImage = slotTransform.Find("Cooldown")?.GetComponent<Image>();
            var cooldownText = slotTransform.Find("Cooldown/Text")?.GetComponent<ITextMeshProUGUIAdapter>();
            var bevelImage = slotTransform.Find("Bevel")?.GetComponent<Image>();
            var cooldownAnimation = slotTransform.GetComponent<Animation>();
            var slotTakenImg = slotTransform.Find("InvFullHighlight");
            Image slotTaken = null;
            if (slotTakenImg)
            {
                slotTaken = slotTakenImg.GetComponent<Image>();
                slotTaken.enabled = false;
            }

            // Animation speed 0 leaves the clip paused, so UpdateCooldown can scrub it by
            // normalizedTime to show progress.
            if (cooldownAnimation != null && cooldownAnimation["SkillReloading"] != null)
            {
                cooldownAnimation["SkillReloading"].speed = 0;
            }

            cooldownImage.gameObject.SetActive(false);
            cooldownText.Enabled = false;
            if (cooldownImage)
            {
                cooldownImage.fillAmount = 0;
            }

            icon.color = new Color(1, 1, 1, 1);
            if (iconTop != null)
            {
                iconTop.color = new Color(1, 1, 1, 1);
            }

            var handler = slotTransform.GetComponent<Handler>();
            if (handler != null)
            {
                // The handler's maxDistance is tripled, allowing a much longer drag before the
                // handler's distance limit applies.
                handler.maxDistance *= 3;
            }

            var slot = new Slot
            {
                root = slotTransform.gameObject,
                rootTransform = slotTransform.GetComponent<RectTransform>(),

                icon = icon,
                iconTop = iconTop,
                glow = glow,
                outline = outline,

                cooldownImage = cooldownImage,
                cooldownText = cooldownText,
                text = slotTransform.Find("Text")?.GetComponent<ITextMeshProUGUIAdapter>(),

                cooldownAnimation = cooldownAnimation,

                bevelImage = bevelImage,

                handler = handler,
                buttonHandler = slotTransform.GetComponent<ButtonHandler>(),

                slotTakenImg = slotTaken
            };

            // Refuses (returns false) while empty or cooling down; accepted presses of items that
            // are not Consumables or Drone only mark the slot in use and return true without using
            // anything.
            handler?.SetPressCallback(() =>
            {
                if (slot.amount == 0 || slot.cooldown > Time.time)
                {
                    return false;
                }
                slot.inUse = true;

                var itemData = Settings.Instance.itemSettings.Items[slot.itemId].data;
                if (itemData.slot != SlotType.Consumables && itemData.slot != SlotType.Drone)
                {
                    return true;
                }

                // A fresh accepted press clears any cancel left from an earlier hold or dispose
                // drag.
                canceled = false;

                CurrentHandler = handler;
                hud.gameManager.inputManager.setInitialConsumableDistanceFlag = true;

                // The pressed icon is made fully transparent while its item is in use, and the
                // other slots get their ready colour back in case an earlier press left them
                // changed.
                if (itemData is ConsumableItemData consumableData)
                {
                    slot.icon.color = new Color(slot.icon.color.r, slot.icon.color.g, slot.icon.color.b, 0f);

                    if (slot.iconTop != null)
                    {
                        slot.iconTop.color = new Color(slot.iconTop.color.r, slot.iconTop.color.g, slot.iconTop.color.b, 0f);
                    }
                }

                for (var i = 0; i < consumableSlots.Length; i++)
                {
                    if (slot == consumableSlots[i]) continue;
                    consumableSlots[i].icon.color = (Color)consumableSlots[i].readyIconColor;
                    if (consumableSlots[i].iconTop != null)
                    {
                        consumableSlots[i].iconTop.color = (Color)consumableSlots[i].readyIconColor;
                    }
                }

                if (slot != rollSlot)
                {
                    rollSlot.icon.color = (Color)rollSlot.readyIconColor;
                }

                var consumable = (ConsumableItemData)itemData;

                // Reports the item id, not the slot, so the receiver sees which item was
                // activated.
                useConsumable(slot.itemId);

                return true;
            });

            // Only while the dispose area is visible does dragging matter: disposed is true when
            // the pointer is within 50 units of its centre on both axes, e.g. an offset of (30,
            // -45) counts and (30, 60) does not.
            handler?.SetDragCallback(position =>
            {
                slot.inUse = true;

                var cancelDistance = (Vector2)cancelArea.position - position;
                if (disposeArea.gameObject.activeSelf)
                {
                    cancelDistance = (Vector2)disposeArea.position - position;
                    disposed = Mathf.Abs(cancelDistance.x) < 50f && Mathf.Abs(cancelDistance.y) < 50f;
                    // OR-assignment keeps canceled true for the rest of the drag once the pointer
                    // has touched the dispose area, even if it moves off again.
                    canceled |= disposed;
                }
            });

            // Release always hides the description and both drop areas, fires dispose only if the
            // pointer ended over the dispose area, then clears the flag for the next drag.
            handler?.SetReleaseCallback(() =>
            {
                slot.inUse = false;
                hud.description.Hide();
                cancelArea.gameObject.SetActive(false);
                disposeArea.gameObject.SetActive(false);

                if (disposed)
                {
                    dispose(slot.itemId);
                }

                disposed = false;
            });

            // A hold on a slot whose item belongs to a known skill shows that skill's localized
            // name and description, keyed as "skillName"/"skillDesc" plus the skill name, and
            // marks the action canceled; items with no matching skill only set inUse.
            handler?.SetHoldCallback(() =>
            {
                slot.inUse = true;
                foreach (var item in SkillSystem.skills)
                {
                    if (item.Value.itemId == slot.itemId)
                    {
                        cancelArea.gameObject.SetActive(false);
                        disposeArea.gameObject.SetActive(false);
                        var description = LocalizationManager.GetLocalizedValue("skillDesc" + item.Value.Name);
                        var skillName = LocalizationManager.GetLocalizedValue("skillName" + item.Value.Name);
                        hud.description.Show(skillName, description);
                        canceled = true;
                        return;
                    }
                }
            });

            return slot;
        }

        /// <summary>
        /// True when any consumable slot is empty or already holds this item; a free slot with a
        /// stale matching id also counts.
        /// </summary>
        public bool CanBeAdded(int itemId)
        {
            for (var i = 0; i < consumableSlots.Length; i++)
            {
                var slot = consumableSlots[i];
                if (slot.amount == 0 || slot.itemId == itemId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Turns on the glow of the first consumable slot with this id, whether or not it still
        /// holds any.
        /// </summary>
        internal void ForceHighlight(int itemId)
        {
            for (var i = 0; i < consumableSlots.Length; i++)
            {
                var slot = consumableSlots[i];
                if (slot.itemId == itemId)
                {
                    slot.glow.SetActive(true);
                    return;
                }
            }
        }

        /// <summary>
        /// Each slot's full-inventory highlight is snapped to opaque instantly and then fades to
        /// transparent over two seconds.
        /// </summary>
        internal void ShowAllSlotsTaken()
        {
            foreach (var cs in consumableSlots)
            {
                cs.slotTakenImg.enabled = true;
                cs.slotTakenImg.CrossFadeAlpha(1, 0, true);
                cs.slotTakenImg.CrossFadeAlpha(0, 2, false);
            }

            // Disabling and re-enabling restarts the notice even if it is already showing.
            allSlotsTakenObj.gameObject.SetActive(false);
            allSlotsTakenObj.gameObject.SetActive(true);
        }

        /// <summary>
        /// Stores an absolute end time for the first matching slot, checking roll, consumables,
        /// then skills; e.g. Cooldown 8 with modifier -2 at Time.time 100 ends at 106. Passive
        /// skills are looked for only in skill slots, and an unmatched id changes nothing.
        /// </summary>
        public void SetCooldown(int itemId, float cooldownModifier)
        {
            if (Settings.Instance.itemSettings.Items[itemId].data is ConsumableItemData data)
            {
                if (rollSlot.itemId == itemId)
                {
                    rollSlot.cooldown = Time.time + data.Cooldown + cooldownModifier;
                    return;
                }

                for (var i = 0; i < consumableSlots.Length; i++)
                {
                    var slot = consumableSlots[i];
                    if (slot.itemId == itemId)
                    {
                        slot.cooldown = Time.time + data.Cooldown + cooldownModifier;
                        return;
                    }
                }
                for (var i = 0; i < skillSlots.Length; i++)
                {
                    var slot = skillSlots[i];
                    if (slot.itemId == itemId)
                    {
                        slot.cooldown = Time.time + data.Cooldown + cooldownModifier;
                        return;
                    }
                }
                return;
            }

            if (Settings.Instance.itemSettings.Items[itemId].data is PassiveSkill passiveSkill)
            {
                for (var i = 0; i < skillSlots.Length; i++)
                {
                    var slot = skillSlots[i];
                    if (slot.itemId == itemId)
                    {
                        slot.cooldown = Time.time + passiveSkill.Cooldown + cooldownModifier;
                        return;
                    }
                }
            }

        }

        /// <summary>
        /// Redraws one slot for the current frame: hides empty slots, greys out blocked ones,
        /// otherwise shows a countdown or the ready state.
        /// </summary>
        void UpdateCooldown(Slot slot)
        {
            if (slot.amount == 0)
            {
                slot.handler.enabled = false;
                slot.rootTransform.gameObject.SetActive(false);
                return;
            }

            slot.rootTransform.gameObject.SetActive(true);
            var data = Settings.Instance.itemSettings.Items[slot.itemId].data as ConsumableItemData;

            // Precedence makes this "disabled, or stunned with a consumable that does not ignore
            // stun", so passive skills (data null) stay usable while stunned.
            if (!enabled || stunned && data != null && !data.IgnoreStun)
            {
                if (slot.handler != null)
                {
                    slot.handler.enabled = false;
                }

                slot.icon.color = (Color)slot.cooldownIconColor;
                if (slot.iconTop != null)
                {
                    slot.iconTop.color = (Color)slot.cooldownIconColor;
                }
                slot.cooldownText.Enabled = false;
                slot.outline.gameObject.SetActive(true);
                slot.cooldownImage.gameObject.SetActive(false);

                return;
            }

            if (slot.handler != null)
            {
                slot.handler.enabled = true;
            }

            // Cooldown length for the progress ratio; 1 second for items that are neither
            // consumables nor passive skills.
            float cooldown = 1;

            if (data != null)
            {
                cooldown = data.Cooldown;
            }
            else
            {
                if (Settings.Instance.itemSettings.Items[slot.itemId].data is PassiveSkill passiveSkill)
                {
                    cooldown = passiveSkill.Cooldown;
                }
            }

            // A floor of 0.1 keeps the division below away from zero or negative lengths.
            if (cooldown <= 0.1f)
            {
                cooldown = 0.1f;
            }

            // Remaining seconds and fraction done; e.g. a 10-second cooldown with 4 left gives
            // progress 0.6 and text "4", and 3.2 left also shows "4" due to rounding up.
            var time = slot.cooldown - Time.time;
            var progress = Mathf.Clamp01(1.0f - time / cooldown);

            if (slot.cooldownAnimation != null)
            {
                slot.cooldownAnimation.Play();
                // A finished cooldown (progress 1) rewinds the clip to its first frame instead of
                // its end frame.
                slot.cooldownAnimation["SkillReloading"].normalizedTime = progress == 1f ? 0 : progress;
            }
            else
            {
                slot.cooldownImage.fillAmount = progress;
            }

            if (time > 0)
            {
                slot.cooldownImage.gameObject.SetActive(true);
                slot.cooldownText.Enabled = true;
                slot.cooldownText.Text = Mathf.CeilToInt(time).ToString();
                slot.icon.color = (Color)slot.cooldownIconColor;
                if (slot.iconTop != null)
                {
                    slot.iconTop.color = (Color)slot.cooldownIconColor;
                }
                slot.outline.gameObject.SetActive(true);
            }
            else
            {
                // Countdown text is on only while cooling, so the glow fires once, on the first
                // frame the slot becomes ready.
                if (slot.cooldownText.Enabled)
                {
                    slot.cooldownText.Enabled = false;
                    slot.glow.SetActive(true);
                }

                slot.icon.color = (Color)slot.readyIconColor;
                if (slot.iconTop != null)
                {
                    slot.iconTop.color = (Color)slot.readyIconColor;
                }
                slot.outline.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Per-frame pass over all slots; must run every frame for countdowns and stun or enable
        /// changes to show.
        /// </summary>
        internal void Update()
        {
            for (var i = 0; i < consumableSlots.Length; i++)
            {
                var slot = consumableSlots[i];

                UpdateCooldown(slot);
                slot.rootTransform.gameObject.SetActive(slot.amount > 0);

                if (avatarManager.LocalAvatar != null)
                {
                    // A slot whose item the local avatar is currently using, or that is being
                    // pressed or dragged, keeps only its base icon and skips the amount text
                    // refresh.
                    if ((avatarManager.LocalAvatar.CurrentState == AvatarController.State.UsingConsumable && avatarManager.LocalAvatar.chosenConsumable == slot.itemId) || slot.inUse)
                    {
                        slot.icon.enabled = true;
                        slot.iconTop.enabled = false;
                        var anchoredPosition = slot.rootTransform.anchoredPosition;
                        slot.rootTransform.anchoredPosition = anchoredPosition;
                        continue;
                    }
                }

                slot.text.Enabled = slot.amount > 0;
                slot.iconTop.enabled = slot.amount > 0;
                var aPos = slot.rootTransform.anchoredPosition;
                slot.rootTransform.anchoredPosition = aPos;
            }

            for (var i = 0; i < skillSlots.Length; i++)
            {
                var slot = skillSlots[i];

                UpdateCooldown(slot);
            }

            UpdateCooldown(rollSlot);
            // The roll button's input is off until its cooldown end time is reached.
            rollSlot.buttonHandler.enabled = rollSlot.cooldown <= Time.time;
        }

        /// <summary>
        /// Set by SetStunned and SetEnabled; UpdateCooldown reads both flags every frame to block
        /// slots.
        /// </summary>
        bool stunned;

        public void SetStunned(bool stunned)
        {
            this.stunned = stunned;
        }

        bool enabled = true;

        public void SetEnabled(bool enabled)
        {
            this.enabled = enabled;
        }

        internal void Show()
        {
            concealer.Show();
        }

        internal void Hide()
        {
            concealer.Hide();
        }

        /// <summary>
        /// Starts a new generation; slots not re-stamped by SetConsumableAmount or
        /// SetPassiveConsumable before Clear will be emptied.
        /// </summary>
        internal void UpdateVersion()
        {
            ++version;
        }

        internal bool RollIsReady()
        {
            return rollSlot.cooldown < Time.time;
        }

        /// <summary>
        /// Empties every slot not stamped with the current version; calling it straight after
        /// UpdateVersion with no setters in between empties them all.
        /// </summary>
        internal void Clear()
        {
            for (var i = 0; i < consumableSlots.Length; i++)
            {
                if (consumableSlots[i].version != version)
                {
                    consumableSlots[i].amount = 0;
                    consumableSlots[i].cooldownImage.gameObject.SetActive(false);
                    if (consumableSlots[i].iconTop != null)
                    {
                        consumableSlots[i].iconTop.enabled = false;
                    }

                    consumableSlots[i].outline.gameObject.SetActive(false);
                }
            }

            for (var i = 0; i < skillSlots.Length; i++)
            {
                if (skillSlots[i].version != version)
                {
                    skillSlots[i].amount = 0;
                    skillSlots[i].icon.enabled = false;
                    skillSlots[i].cooldownImage.gameObject.SetActive(false);
                    skillSlots[i].outline.gameObject.SetActive(false);
                    skillSlots[i].text.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Updates the slot already holding this item, or takes the first free slot in the skill or
        /// consumable list depending on data.Skill; if neither exists the call does nothing.
        /// </summary>
        internal void SetConsumableAmount(int itemId, int amount)
        {
            var data = (ConsumableItemData)Settings.Instance.itemSettings.Items[itemId].data;

            Slot freeSlot = null;

            // The first free slot is remembered but used only after the whole list has been
            // checked for an existing stack of this item.
            var slots = data.Skill ? skillSlots : consumableSlots;

            for (var i = 0; i < slots.Length; i++)
            {
                if (slots[i].amount == 0)
                {
                    if (freeSlot == null)
                    {
                        freeSlot = slots[i];
                    }
                }
                else if (slots[i].itemId == itemId)
                {
                    // Re-stamping even when the amount is unchanged keeps the slot alive through
                    // the next Clear.
                    slots[i].version = version;
                    if (slots[i].amount == amount)
                    {
                        return;
                    }

                    slots[i].amount = amount;
                    slots[i].text.Text = amount.ToString();

                    // An amount of 0 frees the slot and hides its icon and outline; the slot can
                    // then be reused by another item.
                    if (amount == 0)
                    {
                        slots[i].icon.enabled = false;

                        if (slots[i].iconTop != null)
                        {
                            slots[i].iconTop.enabled = false;
                        }
                        slots[i].outline.gameObject.SetActive(false);
                        return;
                    }

                    slots[i].icon.enabled = true;

                    if (slots[i].iconTop != null)
                    {
                        slots[i].iconTop.enabled = true;
                    }
                    slots[i].outline.gameObject.SetActive(true);

                    // Skills never show a count; only ordinary consumables do.
                    slots[i].text.Enabled = !data.Skill;
                    return;
                }
            }

            // A new item needs a positive amount; with no free slot nothing changes, and
            // CanBeAdded reports that case beforehand.
            if (amount > 0 && freeSlot != null)
            {
                freeSlot.version = version;
                freeSlot.itemId = itemId;
                freeSlot.amount = amount;
                freeSlot.text.Enabled = !data.Skill;
                freeSlot.text.Text = freeSlot.amount.ToString();
                freeSlot.icon.enabled = true;

                if (freeSlot.slotTakenImg)
                {
                    // Any highlight still fading from ShowAllSlotsTaken is made transparent at
                    // once.
                    freeSlot.slotTakenImg.CrossFadeAlpha(0, 0, true);
                }

                if (freeSlot.iconTop != null)
                {
                    freeSlot.iconTop.enabled = true;
                }
                freeSlot.outline.gameObject.SetActive(true);

                var baseIndex = Settings.Instance.itemSettings.Items[itemId].baseItem;
                freeSlot.icon.sprite = sprites[baseIndex];
                if (freeSlot.iconTop != null)
                {
                    freeSlot.iconTop.sprite = sprites[baseIndex];
                }

                // Skills get an orange tint at full and half alpha; plain consumables are white
                // with alpha 255 when ready and 102 while cooling.
                if (data.Skill)
                {
                    if (freeSlot.bevelImage != null)
                    {
                        freeSlot.bevelImage.enabled = true;
                    }
                    freeSlot.readyIconColor = new Color32(255, 159, 98, 255);
                    freeSlot.cooldownIconColor = new Color32(255, 159, 98, 127);
                }
                else
                {
                    if (freeSlot.bevelImage != null)
                    {
                        freeSlot.bevelImage.enabled = false;
                    }

                    freeSlot.readyIconColor = new Color(1, 1, 1, 1);
                    freeSlot.cooldownIconColor = new Color(1, 1, 1, 1);
                    freeSlot.readyIconColor.a = 255;
                    freeSlot.cooldownIconColor.a = 102;
                }

                freeSlot.icon.color = (Color)freeSlot.readyIconColor;
                if (freeSlot.iconTop != null)
                {
                    freeSlot.iconTop.color = (Color)freeSlot.readyIconColor;
                }
            }
        }

        /// <summary>
        /// Puts a passive item into the first free skill slot with amount 1 and a blue tint, or
        /// only re-stamps it if already present; with no free slot it is dropped.
        /// </summary>
        internal void SetPassiveConsumable(int itemId)
        {
            Slot freeSlot = null;

            var slots = skillSlots;

            for (var i = 0; i < slots.Length; i++)
            {
                var slot = slots[i];

                if (slot.amount != 0 && slot.itemId == itemId)
                {
                    slot.version = version;
                    return;
                }

                if (slot.amount == 0 && freeSlot == null)
                {
                    freeSlot = slot;
                }
            }

            if (freeSlot != null)
            {
                freeSlot.version = version;
                freeSlot.itemId = itemId;
                freeSlot.amount = 1;
                freeSlot.outline.gameObject.SetActive(true);

                var baseIndex = Settings.Instance.itemSettings.Items[itemId].baseItem;
                freeSlot.icon.sprite = sprites[baseIndex];

                freeSlot.readyIconColor = new Color32(98, 194, 255, 255);
                freeSlot.cooldownIconColor = new Color32(98, 194, 255, 127);

                freeSlot.icon.color = (Color)freeSlot.readyIconColor;
                if (freeSlot.iconTop != null)
                {
                    freeSlot.iconTop.color = (Color)freeSlot.readyIconColor;
                }

                freeSlot.icon.enabled = true;

                if (freeSlot.iconTop != null)
                {
                    freeSlot.iconTop.enabled = true;
                }

                // No count or countdown text is shown for a passive entry when it is placed.
                freeSlot.cooldownText.Enabled = false;

                if (freeSlot.bevelImage != null)
                {
                    freeSlot.bevelImage.enabled = false;
                }
            }
        }
    }
}
