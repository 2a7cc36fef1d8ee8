/*
 * Builds the character customization screen from a prefab and keeps three pieces of selection
 * state (character, item type, slot index); every change to them goes through Refresh. Refresh
 * filters the configured items into shownItems, fills the prefab's fixed slots from that list, and
 * then updates the action button. Update polls the goods' Version, so a change in ownership or
 * price rebuilds the screen unless VersionUpdateEnabled is off. Outside code learns about picks
 * through the events: OnSkinSelected for skins, OnEquipClick for equip or buy, and
 * OnGotoLevelRewardClick with a level number.
 */
using System;
using System.Collections.Generic;
using Client.Game;
using Client.Lobby;
using Client.Lobby.CharCustomization;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.CharacterCustomization
{
    /// <summary>
    /// The character customization screen: a tab per character and per item type, the items of
    /// that pair as slots, and one action button that equips, buys (both through OnEquipClick) or,
    /// for an item that only a level reward gives, leads to the levels map.
    /// </summary>
    internal class CustomizationWindow : MenuView
    {
        private readonly VirtualGoodsInfo vGoodsInfo;
        private readonly CharCustomizationInfo customizationInfo;
        private readonly Transform slotsRoot;
        private readonly Button actionButton;
        private readonly ITextMeshProUGUIAdapter actionLabel;
        /// <summary>
        /// The items matching the current character and type, in settings order. Slot i shows
        /// shownItems[i], and selectedIndex indexes into this list.
        /// </summary>
        private readonly List<ItemData> shownItems = new List<ItemData>();

        private CharacterType choosedCharacter;
        private CharacterType selectedCharacter;
        private ItemType selectedItemType = ItemType.Skin;
        private int selectedIndex;
        private int profileLevel = 1;
        /// <summary>
        /// Starts at -1 so that, unless the goods' Version is itself -1, the first Update call
        /// builds the list.
        /// </summary>
        private int shownVGoodsVersion = -1;

        public event Action OnEquipClick;
        public event Action<string> OnSkinSelected;
        public event Action<int> OnGotoLevelRewardClick;

        /// <summary>
        /// Turned off while a purchase runs, so that the list is not rebuilt under it.
        /// </summary>
        public bool VersionUpdateEnabled { get; set; } = true;

        public CustomizationWindow(Transform parent, VirtualGoodsInfo vGoodsInfo, CharCustomizationInfo customizationInfo)
            : base(parent, "Prefabs/UI/MainMenu/CustomizationWindow")
        {
            this.vGoodsInfo = vGoodsInfo;
            this.customizationInfo = customizationInfo;
            slotsRoot = Transform.Find("Items/Content");
            actionButton = Transform.Find<Button>("ActionButton");
            actionLabel = actionButton.transform.Find<ITextMeshProUGUIAdapter>("Text");
            actionButton.onClick.AddListener(OnActionClick);

            foreach (CharacterType characterType in Enum.GetValues(typeof(CharacterType)))
            {
                // Each listener captures its own copy of the enum value.
                CharacterType tabCharacter = characterType;
                // Tabs are found by the enum value's name, and values without a matching tab
                // object are skipped.
                Transform tab = Transform.Find("Characters/" + tabCharacter);
                if (tab)
                    tab.GetComponent<Button>().onClick.AddListener(() => SelectCharacter(tabCharacter));
            }
            foreach (ItemType itemType in Enum.GetValues(typeof(ItemType)))
            {
                ItemType tabType = itemType;
                Transform tab = Transform.Find("Categories/" + tabType);
                if (tab)
                    tab.GetComponent<Button>().onClick.AddListener(() => SelectItemType(tabType));
            }
            // Slot buttons are wired once, by position, for every child in the prefab. Items
            // beyond the child count are never shown.
            for (int i = 0; i < slotsRoot.childCount; i++)
            {
                // The for-loop variable is shared across iterations, so without this copy every
                // listener would see the final value, childCount, and SelectItem would ignore the
                // click.
                int index = i;
                slotsRoot.GetChild(i).GetComponent<Button>().onClick.AddListener(() => SelectItem(index));
            }
        }

        /// <summary>
        /// The character the player plays; the screen opens on it.
        /// </summary>
        public void SetChoosedCharacter(CharacterType characterType)
        {
            choosedCharacter = characterType;
            SelectCharacter(characterType);
        }

        public CharacterType GetChoosedCharacter()
        {
            return choosedCharacter;
        }

        /// <summary>
        /// The character whose items are shown.
        /// </summary>
        public CharacterType GetSelectedCharacter()
        {
            return selectedCharacter;
        }

        public ItemData GetSelectedItem()
        {
            // Returns null when the filter matched nothing, because selectedIndex 0 is then not
            // below Count 0.
            return selectedIndex < shownItems.Count ? shownItems[selectedIndex] : null;
        }

        public void SetProfileLevel(int level)
        {
            profileLevel = level;
            RefreshActionButton();
        }

        public void Update()
        {
            // Polled each frame; a mismatch means the goods changed since the last Refresh.
            if (VersionUpdateEnabled && vGoodsInfo.Version != shownVGoodsVersion)
                Refresh();
        }

        private void SelectCharacter(CharacterType characterType)
        {
            selectedCharacter = characterType;
            // Switching character always selects the first item; it is then reported if it is a
            // skin, so a shown character follows the selection.
            selectedIndex = 0;
            Refresh();
            ItemData item = GetSelectedItem();
            if (item != null && item.type == ItemType.Skin)
                OnSkinSelected?.Invoke(item.name);
        }

        private void SelectItemType(ItemType itemType)
        {
            selectedItemType = itemType;
            selectedIndex = 0;
            Refresh();
        }

        private void SelectItem(int index)
        {
            // Ignores clicks on slots that hold no item.
            if (index >= shownItems.Count)
                return;
            selectedIndex = index;
            Refresh();
            if (shownItems[index].type == ItemType.Skin)
                OnSkinSelected?.Invoke(shownItems[index].name);
        }

        /// <summary>
        /// Fills the slots with the selected character's items of the selected type, marking the
        /// worn one and the ones not owned.
        /// </summary>
        private void Refresh()
        {
            // The version is recorded before rebuilding, so Update does not trigger another
            // Refresh until the goods change again.
            shownVGoodsVersion = vGoodsInfo.Version;
            shownItems.Clear();
            var items = Client.MonoBehaviours.Settings.Instance.charCustomizationItems;
            for (int i = 0; i < items.Count; i++)
            {
                ItemData item = items.items[i];
                // An item is listed only if its type matches and its characterTypes array contains
                // the selected character.
                if (item.type == selectedItemType && Array.IndexOf(item.characterTypes, selectedCharacter) >= 0)
                    shownItems.Add(item);
            }
            // A selection that no longer fits, for example index 5 when only 3 items match, falls
            // back to the first item.
            if (selectedIndex >= shownItems.Count)
                selectedIndex = 0;

            // The worn item is compared by name with each shown item to place the Equipped mark.
            string wornName = customizationInfo.GetItem(selectedCharacter, selectedItemType).name;
            for (int i = 0; i < slotsRoot.childCount; i++)
            {
                Transform slot = slotsRoot.GetChild(i);
                // Slots without an item are hidden; for example, with 8 slots and 3 items, slots 3
                // to 7 are turned off.
                slot.gameObject.SetActive(i < shownItems.Count);
                if (i >= shownItems.Count)
                    continue;
                ItemData item = shownItems[i];
                slot.Find<ITextMeshProUGUIAdapter>("Name").Text = LocalizationManager.GetLocalizedValue("className" + item.name);
                slot.Find("Equipped").gameObject.SetActive(item.name == wornName);
                slot.Find("Lock").gameObject.SetActive(!IsOwned(item));
                slot.Find("SelectFrame").gameObject.SetActive(i == selectedIndex);
            }
            RefreshActionButton();
        }

        private bool IsOwned(ItemData item)
        {
            VirtualGoodInfo info = vGoodsInfo.GetVirtualGoodInfo(item.name);
            // Default items count as owned even when the player holds none of them.
            return item.isDefault || info.possessionAmount > 0;
        }

        /// <summary>
        /// An item with no silver price is not sold: it comes only as a level reward.
        /// </summary>
        private bool IsLevelReward(ItemData item)
        {
            // An unowned item with a softCurrencyCost of 0 is a level reward; an unowned item
            // costing 500 is for sale. Owned items never count, whatever they cost.
            return !IsOwned(item) && vGoodsInfo.GetVirtualGoodInfo(item.name).softCurrencyCost == 0;
        }

        private void RefreshActionButton()
        {
            ItemData item = GetSelectedItem();
            actionButton.gameObject.SetActive(item != null);
            if (item == null)
                return;

            // The owned check comes first, so an owned item always shows Equip, even if it has no
            // price.
            if (IsOwned(item))
                actionLabel.Text = LocalizationManager.GetLocalizedValue("charCustomEquip");
            else if (IsLevelReward(item))
                actionLabel.Text = LocalizationManager.GetLocalizedValue("charCustomToLevels");
            else
                actionLabel.Text = vGoodsInfo.GetVirtualGoodInfo(item.name).softCurrencyCost.ToString();
        }

        private void OnActionClick()
        {
            ItemData item = GetSelectedItem();
            // With no item selected the button is hidden, and this guard also covers a click that
            // arrives in that state.
            if (item == null)
                return;

            // The levels map opens at the next level, the nearest reward the player can reach.
            if (IsLevelReward(item))
                OnGotoLevelRewardClick?.Invoke(profileLevel + 1);
            else
                OnEquipClick?.Invoke();
        }
    }
}
