using System.Collections.Generic;
using Client.Game.Items;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// Starts the use of consumables: an avatar uses its chosen item for the item's use time,
    /// at the point SetConsumable gave (a mine or turret is placed there). Each use marks the
    /// item pending (its id in the upper 16 bits, the use's number in the lower). Consume is a
    /// use on oneself (healing, gush): consumeIndex counts them and consumeTimer is the time
    /// since the last one, for the heal the game applies.
    /// </summary>
    internal class ConsumablesManager
    {
        internal int consumeIndex;
        internal float consumeTimer = float.MaxValue;

        private readonly GameManager gameManager;
        private readonly Dictionary<int, Vector3> targets = new Dictionary<int, Vector3>();

        internal ConsumablesManager(GameManager gameManager)
        {
            this.gameManager = gameManager;
        }

        /// <summary>
        /// The point where the avatar's chosen consumable will land.
        /// </summary>
        internal void SetConsumable(AvatarController avatar, Vector3 position)
        {
            targets[avatar.id] = position;
        }

        /// <summary>
        /// Starts the use of the avatar's chosen consumable, when it has one left and is on foot.
        /// </summary>
        internal bool UseChosenConsumable(AvatarController avatar)
        {
            int itemId = avatar.chosenConsumable;
            var data = itemId >= 0 ? Settings.Instance.itemSettings.GetItem(itemId) as ConsumableItemData : null;
            if (data == null || !CanUse(avatar, itemId, data))
            {
                return false;
            }

            Vector3 target;
            if ((data.effect == ConsumableEffect.Mine || data.effect == ConsumableEffect.Turret) &&
                targets.TryGetValue(avatar.id, out target))
            {
                gameManager.mineManager.SetMine(target, itemId, avatar.id);
            }

            targets.Remove(avatar.id);
            avatar.UseConsumable(gameManager.GameTime + data.Time);
            if (avatar.isLocalAvatar)
            {
                gameManager.HUD.consumeProgress.SetProgress(data.Time, data.Time);
            }

            avatar.pendingConsumable = (itemId << 16) | avatar.consumableUsageIndex;
            return true;
        }

        /// <summary>
        /// A use on oneself: as UseChosenConsumable, and counted.
        /// </summary>
        internal void Consume(AvatarController avatar)
        {
            if (UseChosenConsumable(avatar))
            {
                consumeIndex++;
                consumeTimer = 0f;
            }
        }

        /// <summary>
        /// Marks the item as the one in use, for a use the caller runs itself (a roll).
        /// </summary>
        internal void UseConsumable(AvatarController avatar, int itemId)
        {
            avatar.chosenConsumable = itemId;
            avatar.pendingConsumable = (itemId << 16) | avatar.consumableUsageIndex;
        }

        internal void Update()
        {
            if (consumeTimer < float.MaxValue)
            {
                consumeTimer += Time.deltaTime;
            }
        }

        private static bool CanUse(AvatarController avatar, int itemId, ConsumableItemData data)
        {
            if (avatar.CurrentState != AvatarController.State.Foot)
            {
                return false;
            }

            int count;
            return data.Skill || (avatar.Inventory.TryGetValue(itemId, out count) && count > 0);
        }
    }
}
