using System.Collections.Generic;
using Client.Game.Buffs;
using Client.Game.Items;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// Thrown projectiles (grenades, molotovs, rolls): each flies along its trajectory at
    /// FlightSpeed units a second and explodes where it ends. The throws of this client are
    /// queued in pendingProjectiles; the players hit by its explosions in pendingDamage (bots
    /// take theirs at once); a projectile stopped early in pendingInterruption. The game sends
    /// or applies what is queued.
    /// </summary>
    internal class GrenadeManager
    {
        /// <summary>
        /// A parabola from startPosition along direction: at distance s its height above the
        /// start is a·s² + b·s; it ends at distance. A value: a launched projectile keeps its own.
        /// </summary>
        internal struct Trajectory
        {
            public Vector3 startPosition;
            public Vector3 direction;
            public float distance;
            public float a;
            public float b;

            public Vector3 GetPoint(float s)
            {
                Vector3 point = startPosition + direction * s;
                point.y += (a * s + b) * s;
                return point;
            }
        }

        internal class Projectile
        {
            public int id;
            public int itemId;
            public int ownerId;
            public float startTime;
            public Trajectory trajectory;
            public GameObject gameObject;
        }

        internal struct Interruption
        {
            public int projectileId;
            public Vector3 position;
        }

        internal struct Damage
        {
            public int culprit;
            public int victimAvatar;
            public int itemId;
            public int damage;
            public bool buff;
        }

        internal const float FlightSpeed = 15f;

        internal readonly List<Projectile> projectiles = new List<Projectile>();
        internal readonly List<Projectile> pendingProjectiles = new List<Projectile>();
        internal readonly List<Interruption> pendingInterruption = new List<Interruption>();
        internal readonly List<Damage> pendingDamage = new List<Damage>();

        private readonly GameManager gameManager;
        private int nextId;

        internal GrenadeManager(GameManager gameManager)
        {
            this.gameManager = gameManager;
        }

        /// <summary>
        /// Throws the item along the trajectory; it is this client's own projectile.
        /// </summary>
        internal Projectile Launch(Trajectory trajectory, int itemId, int ownerId)
        {
            var projectile = new Projectile
            {
                id = (gameManager.LocalClientId << 16) | (nextId++ & 0xffff),
                itemId = itemId,
                ownerId = ownerId,
                startTime = gameManager.GameTime,
                trajectory = trajectory
            };
            Add(projectile);
            pendingProjectiles.Add(projectile);
            return projectile;
        }

        /// <summary>
        /// A projectile another client threw.
        /// </summary>
        internal void AddProjectile(int id, float startTime, Trajectory trajectory)
        {
            if (projectiles.Exists(p => p.id == id))
            {
                return;
            }

            Add(new Projectile { id = id, itemId = -1, ownerId = -1, startTime = startTime, trajectory = trajectory });
        }

        /// <summary>
        /// Stops a projectile where it is: it explodes there.
        /// </summary>
        internal void DestroyProjectile(int id, Vector3 position)
        {
            Projectile projectile = projectiles.Find(p => p.id == id);
            if (projectile != null)
            {
                Explode(projectile, position);
            }
        }

        internal void Update()
        {
            float time = gameManager.GameTime;
            for (int i = projectiles.Count - 1; i >= 0; i--)
            {
                Projectile projectile = projectiles[i];
                float s = (time - projectile.startTime) * FlightSpeed;
                Vector3 position = projectile.trajectory.GetPoint(Mathf.Min(s, projectile.trajectory.distance));
                if (projectile.gameObject != null)
                {
                    projectile.gameObject.transform.position = position;
                }

                if (s >= projectile.trajectory.distance)
                {
                    Explode(projectile, position);
                }
            }
        }

        private void Add(Projectile projectile)
        {
            ItemData data = projectile.itemId >= 0 ? Settings.Instance.itemSettings.GetItem(projectile.itemId) : null;
            GameObject prefab = data != null ? Resources.Load<GameObject>("Prefabs/Consumables/" + data.name) : null;
            if (prefab != null)
            {
                projectile.gameObject = Object.Instantiate(prefab, projectile.trajectory.startPosition, Quaternion.identity);
            }

            projectiles.Add(projectile);
        }

        /// <summary>
        /// Ends the projectile at the position. One of this client's own hits the players and
        /// bots within its item's radius.
        /// </summary>
        private void Explode(Projectile projectile, Vector3 position)
        {
            projectiles.Remove(projectile);
            if (projectile.gameObject != null)
            {
                Object.Destroy(projectile.gameObject);
            }

            var data = projectile.itemId >= 0
                ? Settings.Instance.itemSettings.GetItem(projectile.itemId) as ConsumableItemData
                : null;
            if (data == null)
            {
                return;
            }

            float s = (gameManager.GameTime - projectile.startTime) * FlightSpeed;
            if (s < projectile.trajectory.distance)
            {
                pendingInterruption.Add(new Interruption { projectileId = projectile.id, position = position });
            }

            int damage = (int)data.EffectHealth;
            float radiusSqr = data.EffectRadius * data.EffectRadius;
            foreach (AvatarController avatar in gameManager.AvatarManager.avatars)
            {
                if (avatar.IsBot || avatar.CurrentState == AvatarController.State.Dead ||
                    (avatar.character.transform.position - position).sqrMagnitude > radiusSqr)
                {
                    continue;
                }

                pendingDamage.Add(new Damage
                {
                    culprit = projectile.ownerId,
                    victimAvatar = avatar.id,
                    itemId = projectile.itemId,
                    damage = damage,
                    buff = data.buff != BuffType.None
                });
            }

            if (gameManager.BotManager != null)
            {
                gameManager.BotManager.ExplodeBots(projectile.ownerId, position, data.EffectRadius, damage, data.buff,
                    data.buffAmount, data.buffPeriod, data.buffTicks, data.buffMaxAmount);
            }
        }
    }
}
