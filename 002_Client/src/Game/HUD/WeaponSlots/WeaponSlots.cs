/*
 * Builds the HUD's two on-screen weapon slot buttons from a prefab and drives them. Each Update
 * maps the local avatar's primary and secondary equipment onto the two slots according to
 * isPrimaryOnLeft, and shows the melee item for an empty slot. It compares the result with the
 * cached item ids so that equip animations and image refreshes happen only on change, then
 * refreshes the ammo labels every frame. Taps go through SetCurrentSlot, which either switches
 * weapon or raises OnReloadButtonClick, depending on the canReload flag computed during the last
 * refresh. The swap buttons tell the loot manager which equipment slot a pickup should replace.
 */
using System;
using Client.Game.Items;
using Client.MonoBehaviours;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.HUD.WeaponSlots
{
    internal class WeaponSlots
    {
        /// <summary>
        /// The resolved child objects of the Primary and Secondary halves of the prefab. These are
        /// HUD positions, not equipment slots.
        /// </summary>
        readonly SlotObjects primarySlotObjs;
        readonly SlotObjects secondarySlotObjs;
        readonly HUDView hud;
        readonly Image shootButtonWeaponImageFrame;
        readonly Image shootButtonWeaponImage;
        public Action OnReloadButtonClick;
        /// <summary>
        /// The item ids last shown in each HUD slot, which Update compares against to detect
        /// changes. They start as the knife id, which must also be a valid index into the item
        /// settings, because Update looks up the previous id there.
        /// </summary>
        private int primaryItemId;
        private int secondaryItemId;

        public readonly Transform transform;
        public readonly Canvas canvas;

        /// <summary>
        /// Whether the current slot's clip is below its size. It is recomputed in
        /// UpdateWeaponButton and read when the current slot is tapped.
        /// </summary>
        bool canReload;
        bool visible = true;
        /// <summary>
        /// Set when the current slot has just fallen back to melee while the other slot holds a
        /// weapon. The next Update clears it and switches to the other slot.
        /// </summary>
        bool requiredSetCurrentSlot;

        private struct SlotObjects
        {
            public RectTransform slotTransform;
            public GameObject slotDisabledIcon;
            public Button slotButton;
            public ITextMeshProUGUIAdapter ammoLabel;
            public GameObject reloadLabel;
            public Image titleImage;
            public Image titleFakeImage;
            public Image slotImage;
            public Image slotSelectImage;
            public Animator buttonEquipAnimator;
            public ParticleSystem[] buttonParticles;
            public Image buttonAnimationImage;
            public Image buttonAnimationImage2;
            public RectTransform buttonAnimationMask;
            public GameObject swapWeaponButtonObject;
            public GameObject reloadingObjs;
            public Image reloadingProgressImage;
        }

        public WeaponSlots(HUDView hudView)
        {
            hud = hudView;
            primaryItemId = secondaryItemId = hud.gameManager.ItemManager.knifeItemId;

            var parentTransform = hudView.canvas;
            var prefab = Resources.Load<Transform>(ResourcesInfo.weaponSlotsViewPrefab);
            // The prefab is instantiated with no parent. canvas is the Canvas component on the
            // prefab root.
            transform = UnityEngine.Object.Instantiate(prefab);
            canvas = transform.GetComponent<Canvas>();

            // Looks up one slot's objects by name prefix. "Primary" resolves PrimaryWeaponButton,
            // PrimaryWeaponDisabledIcon and SwapPrimaryWeaponButton under the root, and the rest
            // under the button. Find results are dereferenced at once, so every path must exist in
            // the prefab.
            Func<string, SlotObjects> findObjs = (slotNamePrefix) =>
            {
                SlotObjects slot = new SlotObjects();

                slot.slotTransform = transform.FindChildComponent<RectTransform>(slotNamePrefix + "WeaponButton");
                slot.slotButton = slot.slotTransform.GetComponent<Button>();
                slot.ammoLabel = slot.slotTransform.FindChildComponent<ITextMeshProUGUIAdapter>("Epic_Weapon_equip/Rectangle_glow_v1/Title/AmmoLabel");
                slot.reloadLabel = slot.slotTransform.Find("Epic_Weapon_equip/Rectangle_glow_v1/Title/ReloadLabel").gameObject;
                slot.slotImage = slot.slotTransform.FindChildComponent<Image>("Epic_Weapon_equip/Rectangle_glow_v1/WeaponImage");
                slot.slotSelectImage = slot.slotTransform.FindChildComponent<Image>("Epic_Weapon_equip/Rectangle_glow_v1/SelectedImage");
                slot.titleImage = slot.slotTransform.FindChildComponent<Image>("Epic_Weapon_equip/Rectangle_glow_v1/Title/TitleMask/TitleBack");
                slot.titleFakeImage = slot.slotTransform.FindChildComponent<Image>("Epic_Weapon_equip/Rectangle_glow_v1/Title");
                slot.buttonEquipAnimator = slot.slotTransform.FindChildComponent<Animator>("Epic_Weapon_equip");
                slot.buttonAnimationImage = slot.slotTransform.FindChildComponent<Image>("Epic_Weapon_equip/Rectangle_glow_v1/Image");
                slot.buttonAnimationImage2 = slot.slotTransform.FindChildComponent<Image>("Epic_Weapon_equip/Rectangle_glow_v2");
                slot.buttonAnimationMask = slot.slotTransform.FindChildComponent<RectTransform>("Epic_Weapon_equip/Rectangle_glow_v1");
                slot.buttonParticles = slot.slotTransform.GetComponentsInChildren<ParticleSystem>();

                slot.reloadingProgressImage = slot.slotTransform.FindChildComponent<Image>("ReloadingProgress");
                slot.reloadingObjs = slot.slotTransform.Find("ReloadingObj").gameObject;

                var slotRoot = transform.Find(slotNamePrefix + "WeaponDisabledIcon");
                slot.slotDisabledIcon = slotRoot.gameObject;

                slot.swapWeaponButtonObject = transform.Find("Swap" + slotNamePrefix + "WeaponButton").gameObject;

                // The slot button and its swap button both start hidden; Update and SetVisible
                // show them.
                slot.slotTransform.gameObject.SetActive(false);
                slot.swapWeaponButtonObject.SetActive(false);

                return slot;
            };
            primarySlotObjs = findObjs("Primary");
            secondarySlotObjs = findObjs("Secondary");

            // The weapon image on the shoot button lives under the HUD canvas, not under this
            // prefab.
            shootButtonWeaponImage = parentTransform.transform.FindChildComponent<Image>("Joysticks/Look/End/WeaponImage");
            shootButtonWeaponImageFrame = shootButtonWeaponImage.transform.parent.GetComponent<Image>();

            // The two swap buttons pass opposite values. The primary one passes isPrimaryOnLeft
            // and sets swapWeponState 0, and the secondary one passes its negation and sets 1. So
            // each value is true exactly when its HUD slot shows the equipment primary under
            // Update's mapping.
            primarySlotObjs.swapWeaponButtonObject.GetComponent<Button>().onClick.AddListener(() =>
            {
                hud.gameManager.LootManager.SetPickupSlot(hud.gameManager.AvatarManager.LocalAvatar.character.isPrimaryOnLeft);
                hud.pickUpView.swapWeponState = 0;
            });
            secondarySlotObjs.swapWeaponButtonObject.GetComponent<Button>().onClick.AddListener(() =>
            {
                hud.gameManager.LootManager.SetPickupSlot(!hud.gameManager.AvatarManager.LocalAvatar.character.isPrimaryOnLeft);
                hud.pickUpView.swapWeponState = 1;
            });

            // true marks the primary HUD slot, and SetCurrentSlot decides between reloading and
            // switching.
            primarySlotObjs.slotButton.onClick.AddListener(() => SetCurrentSlot(true));
            secondarySlotObjs.slotButton.onClick.AddListener(() => SetCurrentSlot(false));

            UpdateItemImage(primaryItemId, primarySlotObjs.slotButton, primarySlotObjs.slotImage, primarySlotObjs.titleImage);
            UpdateItemImage(secondaryItemId, secondarySlotObjs.slotButton, secondarySlotObjs.slotImage, secondarySlotObjs.titleImage);
        }

        /// <summary>
        /// Selects by HUD position: false gives the secondary slot's object and true gives the
        /// primary's.
        /// </summary>
        public Image GetReloadingProgressImage(bool primarySlot)
        {
            if (primarySlot == false)
            {
                return secondarySlotObjs.reloadingProgressImage;
            }
            else
            {
                return primarySlotObjs.reloadingProgressImage;
            }
        }

        public GameObject GetReloadingObj(bool primarySlot)
        {
            if (primarySlot == false)
            {
                return secondarySlotObjs.reloadingObjs;
            }
            else
            {
                return primarySlotObjs.reloadingObjs;
            }
        }

        public void Update(AvatarController localAvatar)
        {
            if (localAvatar == null)
                return;

            // A pending switch is handled on its own: the switch runs and the rest of this frame's
            // refresh is skipped, so the labels catch up on the next Update.
            if (requiredSetCurrentSlot)
            {
                requiredSetCurrentSlot = false;
                SetCurrentSlot(!localAvatar.character.isPrimaryOnLeft);
                return;
            }

            // Both swap buttons share one condition from the pickup view.
            primarySlotObjs.swapWeaponButtonObject.SetActive(hud.pickUpView.CanSwapWeapon);
            secondarySlotObjs.swapWeaponButtonObject.SetActive(hud.pickUpView.CanSwapWeapon);

            UpdatePrimaryWeaponState(localAvatar);

            int meleeItemId = localAvatar.Equipment.PeekItem(EquipmentSlotType.MeleeWeapon);
            int primarySlotItemId = localAvatar.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
            // -1 marks an empty equipment slot, which is shown as the melee item. For example,
            // with no primary weapon and melee id 7, primarySlotItemId becomes 7, and that HUD
            // slot then shows its disabled icon.
            if (primarySlotItemId == -1)
            {
                primarySlotItemId = meleeItemId;
            }
            int secondarySlotItemId = localAvatar.Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon);
            if (secondarySlotItemId == -1)
            {
                secondarySlotItemId = meleeItemId;
            }
            // Maps equipment slots to on-screen slots: the current weapon (the equipment primary)
            // goes to the primary HUD slot while isPrimaryOnLeft, else to the secondary one.
            int primaryItemId = localAvatar.character.isPrimaryOnLeft ? primarySlotItemId : secondarySlotItemId;
            int secondaryItemId = localAvatar.character.isPrimaryOnLeft ? secondarySlotItemId : primarySlotItemId;

            // Runs only when the item in this HUD slot has changed. The equip animation depends on
            // whether the old and new items share a base item. The same base fires "go1" and
            // collapses the title, a different base fires "go" and collapses the glow mask, and a
            // change to melee plays neither.
            if (this.primaryItemId != primaryItemId)
            {
                primarySlotObjs.slotTransform.gameObject.SetActive(visible && primaryItemId != meleeItemId);
                primarySlotObjs.slotDisabledIcon.SetActive(visible && primaryItemId == meleeItemId);
                int settingsPrimaryItemId = Settings.Instance.itemSettings.Items[primaryItemId].baseItem;
                int settingsThisPrimaryItemId = Settings.Instance.itemSettings.Items[this.primaryItemId].baseItem;
                if (primaryItemId != meleeItemId)
                {
                    if (settingsPrimaryItemId == settingsThisPrimaryItemId)
                    {
                        primarySlotObjs.buttonEquipAnimator.SetTrigger("go1");
                        primarySlotObjs.titleImage.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 0);
                    }
                    else
                    {
                        primarySlotObjs.buttonEquipAnimator.SetTrigger("go");
                        primarySlotObjs.buttonAnimationMask.sizeDelta = new Vector2(0, 0);
                    }
                }
                UpdateItemImage(primaryItemId, primarySlotObjs.slotButton, primarySlotObjs.slotImage, primarySlotObjs.titleImage,
                                primarySlotObjs.titleFakeImage, primarySlotObjs.buttonParticles, primarySlotObjs.buttonAnimationImage, primarySlotObjs.buttonAnimationImage2);
                this.primaryItemId = primaryItemId;
                // The primary HUD slot is current while isPrimaryOnLeft. If it just became melee
                // and the secondary slot still holds a weapon, a switch is queued for the next
                // Update.
                if (localAvatar.character.isPrimaryOnLeft && primaryItemId == meleeItemId && secondaryItemId != meleeItemId)
                {
                    requiredSetCurrentSlot = true;
                }
            }
            if (this.secondaryItemId != secondaryItemId)
            {
                secondarySlotObjs.slotTransform.gameObject.SetActive(visible && secondaryItemId != meleeItemId);
                secondarySlotObjs.slotDisabledIcon.SetActive(visible && secondaryItemId == meleeItemId);
                int settingsSecondaryItemId = Settings.Instance.itemSettings.Items[secondaryItemId].baseItem;
                int settingsThisSecondaryItemId = Settings.Instance.itemSettings.Items[this.secondaryItemId].baseItem;
                if (secondaryItemId != meleeItemId)
                {
                    if (settingsSecondaryItemId == settingsThisSecondaryItemId)
                    {
                        secondarySlotObjs.buttonEquipAnimator.SetTrigger("go1");
                        secondarySlotObjs.titleImage.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 0);
                    }
                    else
                    {
                        secondarySlotObjs.buttonEquipAnimator.SetTrigger("go");
                        secondarySlotObjs.buttonAnimationMask.sizeDelta = new Vector2(0, 0);
                    }
                }
                UpdateItemImage(secondaryItemId, secondarySlotObjs.slotButton, secondarySlotObjs.slotImage, secondarySlotObjs.titleImage,
                                secondarySlotObjs.titleFakeImage, secondarySlotObjs.buttonParticles, secondarySlotObjs.buttonAnimationImage, secondarySlotObjs.buttonAnimationImage2);
                this.secondaryItemId = secondaryItemId;

                // This mirrors the primary check, since the secondary HUD slot is current when
                // isPrimaryOnLeft is false.
                if (!localAvatar.character.isPrimaryOnLeft && secondaryItemId == meleeItemId && primaryItemId != meleeItemId)
                {
                    requiredSetCurrentSlot = true;
                }
            }

            // Every frame, slots holding a real weapon are shown (subject to visible) and their
            // ammo is refreshed. The current slot gets the selection image and a white ammo label,
            // and the other slot gets a gray one. Melee slots are not touched here, so they keep
            // the state set when they changed.
            if (primaryItemId != meleeItemId)
            {
                primarySlotObjs.slotTransform.gameObject.SetActive(visible);
                primarySlotObjs.slotDisabledIcon.SetActive(false);
                UpdateWeaponButton(primaryItemId != meleeItemId ? primaryItemId : -1, localAvatar.character.isPrimaryOnLeft, localAvatar,
                                primarySlotObjs.slotTransform, primarySlotObjs.ammoLabel, primarySlotObjs.reloadLabel);

                primarySlotObjs.slotSelectImage.enabled = localAvatar.character.isPrimaryOnLeft;
                primarySlotObjs.ammoLabel.Color = localAvatar.character.isPrimaryOnLeft ? Color.white : Color.gray;
            }

            if (secondaryItemId != meleeItemId)
            {
                secondarySlotObjs.slotTransform.gameObject.SetActive(visible);
                secondarySlotObjs.slotDisabledIcon.SetActive(false);
                UpdateWeaponButton(secondaryItemId != meleeItemId ? secondaryItemId : -1, !localAvatar.character.isPrimaryOnLeft, localAvatar,
                                secondarySlotObjs.slotTransform, secondarySlotObjs.ammoLabel, secondarySlotObjs.reloadLabel);

                secondarySlotObjs.slotSelectImage.enabled = !localAvatar.character.isPrimaryOnLeft;
                secondarySlotObjs.ammoLabel.Color = !localAvatar.character.isPrimaryOnLeft ? Color.white : Color.gray;
            }
        }

        /// <summary>
        /// Returns false and hides the image when itemId falls outside the item settings array.
        /// Otherwise it loads the sprite by the item name up to its first underscore, so
        /// "Rifle_Gold" loads "Rifle", while a leading underscore keeps the whole name. It then
        /// tints the title, glow images and particles by rarity.
        /// </summary>
        bool UpdateItemImage(int itemId, Button button, Image image, Image titleImage = null, Image fakeTitleImage = null, ParticleSystem[] ps = null, Image animationImage = null, Image animationImage2 = null)
        {
            var items = Settings.Instance.itemSettings.Items;
            if (itemId < 0 || itemId > items.Length - 1)
            {
                if (image.enabled)
                {
                    image.enabled = false;
                }
                return false;
            }
            else if (!image.enabled)
            {
                image.enabled = true;
            }
            var data = Settings.Instance.itemSettings.Items[itemId].data;
            string name = data.name;
            int underscoreIndex = name.IndexOf('_');
            if (underscoreIndex > 0)
                name = name.Substring(0, underscoreIndex);
            image.sprite = ItemsSpritesLoader.DownloadSprite(name, data.slot);
            image.preserveAspect = true;

            Color32 color = RarityColor.Get(data.rarity);
            image.color = RarityColor.GetForWeaponImage(data.rarity);

            if (fakeTitleImage != null)
            {
                fakeTitleImage.color = titleImage.color;
            }
            if (titleImage != null)
            {
                titleImage.color = color;
            }
            if (animationImage != null)
            {
                // The glow images take the rarity hue with alpha 0, so they carry the right color
                // while staying invisible until their alpha is raised.
                Color32 color2 = color;
                color2.a = 0;
                animationImage.color = color2;
                animationImage2.color = color2;
            }
            if (ps != null)
            {
                foreach (var p in ps)
                {
                    // p.main returns a module struct whose setters write through to the particle
                    // system, so assigning through this local copy takes effect.
                    var mainModule = p.main;
                    mainModule.startColor = new ParticleSystem.MinMaxGradient(color);
                }
            }

            return true;
        }

        /// <summary>
        /// Fills one slot's ammo label as clip/inventory and, for the current slot, recomputes
        /// canReload. A weapon with no Clips entry counts as having a full clip. For example,
        /// clipSize 30, clip 5 and inventory 60 give "5/60", canReload true and a visible reload
        /// label. With inventory 0, canReload stays true but the label is hidden.
        /// </summary>
        void UpdateWeaponButton(int itemId, bool isCurrent, AvatarController localAvatar, RectTransform rectTransform, ITextMeshProUGUIAdapter ammoLabel, GameObject reloadLabel)
        {
            if (!isCurrent)
            {
                reloadLabel.gameObject.SetActive(false);
            }
            else
            {
                // canReload is reset first, so the early return below leaves it false when the
                // current slot is empty.
                canReload = false;
            }
            if (itemId < 0)
            {
                reloadLabel.gameObject.SetActive(false);
                ammoLabel.Text = "";
                return;
            }
            var data = Settings.Instance.itemSettings.Items[itemId];
            int baseItemId = data.baseItem;
            int clipSize = ((WeaponItemData)data.data).GetAmmoInClip();
            // Ammo is keyed by base item id, so items with the same base share one count.
            int inventory = localAvatar.Inventory.ContainsKey(baseItemId) ? localAvatar.Inventory[baseItemId] : 0;
            int clip = localAvatar.Clips.ContainsKey(baseItemId) ? localAvatar.Clips[baseItemId] : clipSize;
            ammoLabel.Text = string.Format("{0}/{1}", clip.ToString(), inventory.ToString());
            if (isCurrent)
            {
                canReload = clip < clipSize;
            }
            reloadLabel.gameObject.SetActive(((clip < clipSize) && inventory > 0) && isCurrent);
        }

        void OnReloadButton()
        {
            if (OnReloadButtonClick != null)
                OnReloadButtonClick();
        }

        /// <summary>
        /// primary names the tapped HUD slot, which is the current one exactly when it equals
        /// isPrimaryOnLeft. Tapping the current slot raises the reload callback if canReload is
        /// set, and tapping the other slot switches weapon. Update's queued switch relies on this
        /// by passing the non-current slot.
        /// </summary>
        void SetCurrentSlot(bool primary)
        {
            var LocalAvatar = hud.gameManager.AvatarManager.LocalAvatar;
            if (LocalAvatar == null)
                return;

            if (LocalAvatar.character.isPrimaryOnLeft == primary)
            {
                if (canReload)
                {
                    OnReloadButton();
                    return;
                }
                return;
            }
            LocalAvatar.SwitchWeapon();
        }

        /// <summary>
        /// Returns early unless the avatar is on foot or using a consumable, has an equipment
        /// primary weapon, and is not in the middle of a melee hit.
        /// </summary>
        void UpdatePrimaryWeaponState(AvatarController localAvatar)
        {
            if (localAvatar.CurrentState != AvatarController.State.Foot && localAvatar.CurrentState != AvatarController.State.UsingConsumable)
                return;

            int itemId = localAvatar.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
            if (itemId < 0 || localAvatar.IsMeleeHit)
                return;

            var state = localAvatar.CurWeaponState;
        }

        /// <summary>
        /// Stores the flag for Update and applies it at once using the cached item ids: a slot
        /// holding the melee item shows the disabled icon instead of the button. With no local
        /// avatar, only the flag is stored.
        /// </summary>
        internal void SetVisible(bool value)
        {
            visible = value;
            var localAvatar = hud.gameManager.AvatarManager.LocalAvatar;
            if (localAvatar == null)
                return;

            int meleeItemId = localAvatar.Equipment.PeekItem(EquipmentSlotType.MeleeWeapon);
            primarySlotObjs.slotTransform.gameObject.SetActive(visible && (primaryItemId != meleeItemId));
            primarySlotObjs.slotDisabledIcon.SetActive(visible && primaryItemId == meleeItemId);

            secondarySlotObjs.slotTransform.gameObject.SetActive(visible && (secondaryItemId != meleeItemId));
            secondarySlotObjs.slotDisabledIcon.SetActive(visible && (secondaryItemId == meleeItemId));
        }
    }
}
