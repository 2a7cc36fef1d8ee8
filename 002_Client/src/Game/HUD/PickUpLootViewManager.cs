/*
 * Runs the loot pickup on the HUD each frame. Every 0.5 s it asks the loot manager for items near
 * the spot where the player last stopped. It then fits a growing pool of highlights (name label
 * plus screen tracker) to the targets it finds. While the avatar stands still on foot or kneeling,
 * a pickup timer counts down and each item's progress is updated; when the timer ends, eligible
 * items are picked up. Weapons that would need a swap are held back until swapWeponState is set to
 * 0 or more.
 */
using System.Collections.Generic;
using Client.Game.Items;
using Client.MonoBehaviours;
using Client.UI;
using Client.UI.Concealers;
using Client.UI.Concealers.Builders;
using UnityEngine;

namespace Client.Game.HUD
{
    internal class PickUpLootViewManager
    {
        /// <summary>
        /// One reusable highlight: a name label that follows an item on screen and can fade in and
        /// out.
        /// </summary>
        private class ItemHighlight
        {
            internal IObjectConcealer objNameConcealer;
            internal ITextMeshProUGUIAdapter objNameLabel;
            internal ObjectTrackerForUI targetHighlighter;

            internal void Hide()
            {
                // Clearing the tracker target stops the label following the item, so a hidden
                // highlight keeps no reference to old loot.
                targetHighlighter.Target = null;
                objNameConcealer.Hide();
            }
        }

        private readonly ConcealerBuilder concealerBuilder;
        private PickUpIndicator pickUpIndicator;
        private float nearestLootUpdInterval = 0.5f;
        /// <summary>
        /// Starts at the configured pickup time and is reset to it whenever the player moves.
        /// </summary>
        private float timeLeftForPickUp = Settings.Instance.playerSettings.timeForItemPickUp;
        /// <summary>
        /// Starts at 0, so the first Update searches for loot right away.
        /// </summary>
        private float timeToUpdNearestLoot;
        /// <summary>
        /// Spot where the player last came to rest. The loot search is centred here, and moving
        /// more than 0.7 from it cancels the pickup.
        /// </summary>
        private Vector3 lastPlayerPos = Vector3.zero;

        private readonly LocalAvatarItemsComparer itemsComparer;

        private readonly HUDView hud;
        private readonly List<ItemHighlight> itemHightlights = new List<ItemHighlight>();
        /// <summary>
        /// Number of pool entries in use; itemHightlights can hold more entries that are hidden.
        /// </summary>
        private int itemHighlightCount;

        /// <summary>
        /// Values of 0 or more make Update pick up the stored swap candidate. Within this class it
        /// is only ever set back to -1.
        /// </summary>
        internal int swapWeponState = -1;
        private float swapWeaponStartTime = 0f;

        internal bool CanSwapWeapon { get; private set; }

        public bool IsVisible { get; private set; }

        public PickUpLootViewManager(HUDView hud, ConcealerBuilder concealerBuilder)
        {
            this.hud = hud;
            this.concealerBuilder = concealerBuilder;

            itemsComparer = new LocalAvatarItemsComparer(hud.gameManager);

            pickUpIndicator = Resources.Load<PickUpIndicator>("Prefabs/UI/HUD/PickUpIndicator");
            pickUpIndicator = UnityEngine.Object.Instantiate(pickUpIndicator, hud.playerHPProgressBar.transform, false);
            // Sibling index 0 draws the indicator behind the HP bar's other children.
            pickUpIndicator.transform.SetSiblingIndex(0);
        }

        private void AddTargetHighlight()
        {
            var prefab = Resources.Load<Transform>(ResourcesInfo.lootPickupViewPrefabPath);
            var root = UnityEngine.Object.Instantiate(prefab);
            root.SetParent(hud.canvas.transform, false);
            var objNameRoot = root.Find("ObjectName").transform;
            var objNameLabel = objNameRoot.FindChildComponent<ITextMeshProUGUIAdapter>("Text");
            // The shared builder is set to start hidden and aimed at this label before building,
            // so earlier settings on it don't carry over.
            concealerBuilder.IsVisibleAtStart = false;
            concealerBuilder.TargetObject = objNameRoot.gameObject;
            var objNameConcealer = concealerBuilder.BuildConcealer();
            var targetHighlighter = new ObjectTrackerForUI(hud.canvas, UnityEngine.Camera.main);
            targetHighlighter.SetUITarget((RectTransform)objNameRoot);
            // SetTargetWorldPoint divides screen pixels by the canvas scale factor, so this offset
            // puts the label 50 canvas units above the item.
            targetHighlighter.Offset = new Vector2(0, 50);
            itemHightlights.Add(new ItemHighlight() { objNameLabel = objNameLabel, objNameConcealer = objNameConcealer, targetHighlighter = targetHighlighter });
        }

        public void Update()
        {
            var localAvatar = hud.gameManager.AvatarManager.LocalAvatar;
            bool onFootOrKneeing = localAvatar != null && (localAvatar.CurrentState == AvatarController.State.Foot
                || localAvatar.CurrentState == AvatarController.State.Knee);

            // Throttles the costly nearest-loot search to once per nearestLootUpdInterval rather
            // than once per frame.
            timeToUpdNearestLoot -= Time.deltaTime;
            if (timeToUpdNearestLoot <= 0)
            {
                timeToUpdNearestLoot = nearestLootUpdInterval;

                if (!onFootOrKneeing)
                {
                    hud.gameManager.LootManager.ClearPickupTargets();
                }
                else
                {
                    // Search radius 3 around lastPlayerPos, raised to the avatar's eye height.
                    hud.gameManager.LootManager.FindNearestItemInstances(
                        new Vector3(lastPlayerPos.x, lastPlayerPos.y + localAvatar.EyeHeight, lastPlayerPos.z),
                        3f);
                }

                if (hud.gameManager.LootManager.pickupTargets.Count == 0)
                {
                    HideItemHighlights();
                }
                else
                {
                    var targets = hud.gameManager.LootManager.pickupTargets;
                    // Example: 2 pooled, 2 in use, 4 targets. Two highlights are added, none are
                    // hidden, 4 are in use. If the next search finds 1 target, entries 1 to 3 are
                    // hidden and the count drops to 1.
                    for (int i =  itemHightlights.Count; i < targets.Count; i ++)
                    {
                        AddTargetHighlight();
                    }
                    for(int i = targets.Count; i < itemHighlightCount; ++i)
                    {
                        itemHightlights[i].Hide();
                    }
                    itemHighlightCount = targets.Count;
                    for(int i=0; i<itemHighlightCount; ++i)
                    {
                        var highlight = itemHightlights[i];
                        var target = targets[i];
                        highlight.targetHighlighter.Target = target.itemInstance.gameObject.transform;
                        // The localization key is built from the item object's name.
                        string nameKey = "lootItemName" + target.itemInstance.gameObject.name;
                        string objName = LocalizationManager.GetLocalizedValue(nameKey);
                        highlight.objNameLabel.Text = objName;
                        highlight.objNameConcealer.Show();
                    }
                }
            }

            // Runs every frame, not only on a refresh, so the labels follow their items as the
            // camera moves.
            for (int i = 0; i < itemHighlightCount; i++)
            {
                itemHightlights[i].targetHighlighter.Update();
            }

            if (localAvatar == null)
            {
                return;
            }

            // Moving more than 0.7 from the rest spot, leaving foot or knee state, or moving
            // faster than 0.3 restarts everything. The new position becomes the rest spot, any
            // swap offer is cancelled and the timer resets.
            if (Vector3.Distance(localAvatar.character.transform.position, lastPlayerPos) > 0.7f || !onFootOrKneeing
                || localAvatar.Velocity.magnitude > 0.3f)
            {
                lastPlayerPos = localAvatar.character.transform.position;
                CanSwapWeapon = false;
                swapWeponState = -1;
                timeLeftForPickUp = Settings.Instance.playerSettings.timeForItemPickUp;
                return;
            }
            if (hud.gameManager.LootManager.pickupTargets.Count == 0)
            {
                return;
            }

            timeLeftForPickUp -= Time.deltaTime;
            // Fraction of the pickup time already used. Example: 1 s configured and 0.25 s left
            // gives 0.75, and items get SetProgress(0.25).
            float progress = (Settings.Instance.playerSettings.timeForItemPickUp - timeLeftForPickUp) / Settings.Instance.playerSettings.timeForItemPickUp;

            var primaryWeaponId = localAvatar.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
            var secondaryWeaponId = localAvatar.Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon);
            // An empty slot gives -1, which the swap test below treats as having no weapon there.
            int primaryWeapBaseItem = primaryWeaponId >= 0 ? Settings.Instance.itemSettings.Items[primaryWeaponId].baseItem : -1;
            int secondaryWeapBaseItem = secondaryWeaponId >= 0 ? Settings.Instance.itemSettings.Items[secondaryWeaponId].baseItem : -1;

            LootManager.ItemInstance swapItemInstance = null;
            int weaponPickUpCount = 0;
            foreach (var pt in hud.gameManager.LootManager.pickupTargets)
            {
                var itemInstance = pt.itemInstance;
                if (itemInstance.itemData is WeaponItemData)
                {
                    int lootableBaseItem = Settings.Instance.itemSettings.Items[itemInstance.itemId].baseItem;
                    // The item is a swap candidate only when both slots are filled and its base
                    // item matches neither equipped weapon. These candidates get no progress and
                    // are not picked up by the timer.
                    if (primaryWeapBaseItem >= 0 && primaryWeapBaseItem != lootableBaseItem && secondaryWeapBaseItem >= 0 && secondaryWeapBaseItem != lootableBaseItem)
                    {
                        if (swapWeponState < 0)
                        {
                            // The first sighting turns on CanSwapWeapon and records the time.
                            // After 2 s the hint appears once, because MaxValue keeps the time
                            // check false until movement resets the state.
                            if (!CanSwapWeapon)
                            {
                                swapWeaponStartTime = Time.time;
                                CanSwapWeapon = true;
                                continue;
                            }
                            else if (Time.time - swapWeaponStartTime > 2f)
                            {
                                swapWeaponStartTime = float.MaxValue;
                                hud.ShowLocalPlayerMessage(LocalizationManager.GetLocalizedValue("messagePressSwapWeapon"), false);
                            }
                            continue;
                        }
                        else
                        {
                            // With a swap requested, the last candidate in the list is kept for
                            // pickup after the loop.
                            swapItemInstance = itemInstance;
                            continue;
                        }
                    }
                    else if ((weaponPickUpCount == 1 && (primaryWeaponId >= 0 || secondaryWeaponId >= 0)) || weaponPickUpCount == 2)
                        continue;

                    ++weaponPickUpCount;
                }

                itemInstance.item.SetProgress(1f - progress);

                if (timeLeftForPickUp <= 0)
                {
                    PickUpItem(itemInstance);
                }
            }

            // A swap request is handled once: the state resets, the candidate (if any) is picked
            // up and the targets are cleared.
            if (swapWeponState >= 0)
            {
                swapWeponState = -1;
                if (swapItemInstance != null)
                {
                    PickUpItem(swapItemInstance);
                }
                hud.gameManager.LootManager.ClearPickupTargets();
            }

            pickUpIndicator.ShowEnqueuedItems();
            // When the timer has run out, the targets are cleared so the same items are not
            // handled again before the next search.
            if (timeLeftForPickUp <= 0)
            {
                hud.gameManager.LootManager.ClearPickupTargets();
            }
        }

        private void HideItemHighlights()
        {
            for (int i = 0; i < itemHighlightCount; i++)
            {
                itemHightlights[i].Hide();
            }
            itemHighlightCount = 0;
        }

        private void PickUpItem(LootManager.ItemInstance itemInstance)
        {
            if (itemInstance == null)
            {
                return;
            }

            int instanceId = itemInstance.instanceId;
            int newTotalItemQuantity;

            // itemId comes back from the request along with the new total quantity for the
            // message.
            int itemId = hud.gameManager.RequestItemPickup(instanceId, out newTotalItemQuantity);

            var itemData = itemInstance.itemData;
            int itemQuantity = newTotalItemQuantity;

            // When the request reports 0, the amount is rebuilt from the avatar's inventory plus
            // clips for the base item. Example: 30 in inventory and 10 in clips shows 40.
            if (itemQuantity == 0)
            {
                var localAvatar = hud.gameManager.AvatarManager.LocalAvatar;
                itemQuantity = 0;
                if (localAvatar != null)
                {
                    int baseItem = Settings.Instance.itemSettings.Items[itemId].baseItem;
                    if (localAvatar.Inventory.ContainsKey(baseItem))
                        itemQuantity += localAvatar.Inventory[baseItem];
                    if (localAvatar.Clips.ContainsKey(baseItem))
                        itemQuantity += localAvatar.Clips[baseItem];
                }
            }
            hud.gameManager.GameAudioManager.PlayItemPickup(itemId);
            var message = new PickUpMessageObject.MessageParams
            {
                name = itemInstance.gameObject.name,
                quantity = itemQuantity,
                rarity = itemData.rarity
            };

            pickUpIndicator.Enqueue(message);
        }
    }
}
