using System.Collections.Generic;
using Client.Game.Buffs;
using Client.Game.Items;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// Mines and turrets on the map. A mine arms ArmTime seconds after it is set; an enemy
    /// avatar that comes within TriggerRadius starts its warning, and WarningTime seconds later
    /// it explodes with its item's damage and radius. Shots wear a mine's or turret's health down;
    /// a mine at zero explodes at once. This client's new mines, started warnings and the players
    /// its explosions hit are queued for the game to send or apply (bots take theirs at once).
    /// </summary>
    internal class MineManager
    {
        internal enum MineState
        {
            Armed,
            Warning,
            Turret,
            Exploded
        }

        internal class Mine
        {
            public int id;
            public int itemId;
            public int peer;
            public MineState state;
            public int health;
            public float startTime;
            public float explosionTime = float.MaxValue;
            public bool visibleInFog;
            public Transform transform;
        }

        internal struct MineExplosion
        {
            public int mineId;
            public float explosionTime;
        }

        internal struct Damage
        {
            public int culpritPeer;
            public int victimPeer;
            public int weaponId;
            public int damage;
            public bool buffApplied;
        }

        internal const float ArmTime = 1f;
        internal const float WarningTime = 1f;
        internal const float TriggerRadius = 2f;
        internal const int MineHealth = 50;

        internal readonly List<Mine> mines = new List<Mine>();
        internal readonly List<Mine> pendingMines = new List<Mine>();
        internal readonly List<MineExplosion> pendingMineExplosion = new List<MineExplosion>();
        internal readonly List<Damage> pendingDamage = new List<Damage>();

        private readonly GameManager gameManager;
        private int nextId;

        internal MineManager(GameManager gameManager)
        {
            this.gameManager = gameManager;
        }

        /// <summary>
        /// This client sets a mine (or a turret) of the item for its owner.
        /// </summary>
        internal Mine SetMine(Vector3 position, int itemId, int ownerId)
        {
            Mine mine = Create((gameManager.LocalClientId << 16) | (nextId++ & 0xffff), itemId, ownerId,
                gameManager.GameTime, position);
            pendingMines.Add(mine);
            return mine;
        }

        /// <summary>
        /// A mine another client set.
        /// </summary>
        internal void AddMine(int id, float startTime, Vector3 position)
        {
            if (mines.Exists(m => m.id == id))
            {
                return;
            }

            Create(id, -1, -1, startTime, position);
        }

        /// <summary>
        /// A shot hit the object: when it is a mine, the hit is requested through the game and
        /// true returned.
        /// </summary>
        internal bool ProcessHit(GameObject hitObject, int shooterId, float damage)
        {
            if (hitObject == null)
            {
                return false;
            }

            foreach (Mine mine in mines)
            {
                if (mine.transform != null && mine.transform.gameObject == hitObject)
                {
                    gameManager.RequestMineHit(mine.id, shooterId, (int)damage);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Takes the damage off the mine; a mine (not a turret) at zero explodes.
        /// </summary>
        internal void HitMine(int mineId, int damage)
        {
            Mine mine = mines.Find(m => m.id == mineId);
            if (mine == null)
            {
                return;
            }

            mine.health -= damage;
            if (mine.health > 0)
            {
                return;
            }

            if (mine.state == MineState.Turret)
            {
                Remove(mine);
            }
            else
            {
                Explode(mine);
            }
        }

        /// <summary>
        /// An explosion of the owner at the position: players within the radius are queued, bots
        /// hit at once.
        /// </summary>
        internal void Explosion(int ownerId, int damage, Vector3 position, float radius, int weaponId = -1,
            ConsumableItemData data = null)
        {
            float radiusSqr = radius * radius;
            foreach (AvatarController avatar in gameManager.AvatarManager.avatars)
            {
                if (avatar.IsBot || avatar.CurrentState == AvatarController.State.Dead ||
                    (avatar.character.transform.position - position).sqrMagnitude > radiusSqr)
                {
                    continue;
                }

                pendingDamage.Add(new Damage
                {
                    culpritPeer = ownerId,
                    victimPeer = avatar.id,
                    weaponId = weaponId,
                    damage = damage,
                    buffApplied = data != null && data.buff != BuffType.None
                });
            }

            if (gameManager.BotManager != null)
            {
                gameManager.BotManager.ExplodeBots(ownerId, position, radius, damage,
                    data != null ? data.buff : BuffType.None, data != null ? data.buffAmount : 0f,
                    data != null ? data.buffPeriod : 0f, data != null ? data.buffTicks : 0,
                    data != null ? data.buffMaxAmount : 0f);
            }
        }

        internal void Update()
        {
            float time = gameManager.GameTime;
            for (int i = mines.Count - 1; i >= 0; i--)
            {
                Mine mine = mines[i];
                if (mine.transform != null && gameManager.FogOfWarManager != null)
                {
                    mine.visibleInFog = gameManager.FogOfWarManager.PointIsVisible(mine.transform.position);
                }

                if (mine.state == MineState.Armed && time - mine.startTime >= ArmTime && mine.itemId >= 0 &&
                    EnemyNear(mine))
                {
                    mine.state = MineState.Warning;
                    mine.explosionTime = time + WarningTime;
                    pendingMineExplosion.Add(new MineExplosion { mineId = mine.id, explosionTime = mine.explosionTime });
                }

                if (mine.state == MineState.Warning && time >= mine.explosionTime)
                {
                    Explode(mine);
                }
            }
        }

        private Mine Create(int id, int itemId, int ownerId, float startTime, Vector3 position)
        {
            var data = itemId >= 0 ? Settings.Instance.itemSettings.GetItem(itemId) as ConsumableItemData : null;
            GameObject prefab = data != null ? Resources.Load<GameObject>("Prefabs/Consumables/" + data.name) : null;
            GameObject gameObject = prefab != null
                ? Object.Instantiate(prefab, position, Quaternion.identity)
                : new GameObject(data != null ? data.name : "Mine");
            gameObject.transform.position = position;

            var mine = new Mine
            {
                id = id,
                itemId = itemId,
                peer = ownerId,
                state = data != null && data.effect == ConsumableEffect.Turret ? MineState.Turret : MineState.Armed,
                health = MineHealth,
                startTime = startTime,
                transform = gameObject.transform
            };
            mines.Add(mine);
            return mine;
        }

        private bool EnemyNear(Mine mine)
        {
            float radiusSqr = TriggerRadius * TriggerRadius;
            foreach (AvatarController avatar in gameManager.AvatarManager.avatars)
            {
                if (avatar.id != mine.peer && avatar.CurrentState != AvatarController.State.Dead &&
                    (avatar.character.transform.position - mine.transform.position).sqrMagnitude <= radiusSqr)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The mine explodes: a mine of this client hurts those around it.
        /// </summary>
        private void Explode(Mine mine)
        {
            mine.state = MineState.Exploded;
            Vector3 position = mine.transform != null ? mine.transform.position : Vector3.zero;
            var data = mine.itemId >= 0 ? Settings.Instance.itemSettings.GetItem(mine.itemId) as ConsumableItemData : null;
            if (data != null)
            {
                Explosion(mine.peer, (int)data.EffectHealth, position, data.EffectRadius, mine.itemId, data);
            }

            Remove(mine);
        }

        private void Remove(Mine mine)
        {
            mines.Remove(mine);
            if (mine.transform != null)
            {
                Object.Destroy(mine.transform.gameObject);
            }
        }
    }
}
