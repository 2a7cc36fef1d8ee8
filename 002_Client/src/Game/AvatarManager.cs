using System.Collections.Generic;
using Client.Game.Items;
using Client.MonoBehaviours;
using Client.Network.Lobby.Skills;
using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// The avatars of the match (players and bots) by id, the local player's own one, the pool
    /// of weapon models they hold, and the hit tests of shots against them.
    /// </summary>
    internal class AvatarManager
    {
        internal const string WeaponsPath = "Prefabs/Weapons/";

        internal readonly GameManager gameManager;
        internal readonly List<AvatarController> avatars = new List<AvatarController>();

        private readonly Dictionary<int, AvatarController> avatarsById = new Dictionary<int, AvatarController>();
        private readonly Dictionary<int, Stack<Weapon>> weaponPool = new Dictionary<int, Stack<Weapon>>();

        internal AvatarManager(GameManager gameManager)
        {
            this.gameManager = gameManager;
        }

        internal AvatarController LocalAvatar { get; private set; }

        /// <summary>
        /// The local avatar's id, or -1 while there is none.
        /// </summary>
        internal int LocalAvatarId { get { return LocalAvatar != null ? LocalAvatar.id : -1; } }

        /// <summary>
        /// Creates an avatar of the character type for a player or a bot and adds it to the match.
        /// </summary>
        internal AvatarController AddAvatar(int avatarId, int peerId, CharacterType characterType, SkillSet activeSkills,
            SkillSet passiveSkills)
        {
            RemoveAvatar(avatarId);
            var avatar = new AvatarController(this, characterType);
            avatar.Initialize(avatarId, peerId, activeSkills, passiveSkills);
            avatars.Add(avatar);
            avatarsById[avatarId] = avatar;
            return avatar;
        }

        internal AvatarController GetAvatar(int id)
        {
            AvatarController avatar;
            return avatarsById.TryGetValue(id, out avatar) ? avatar : null;
        }

        /// <summary>
        /// The local player's avatar, or null when it has died.
        /// </summary>
        internal void SetLocalAvatar(AvatarController avatar)
        {
            if (LocalAvatar != null)
            {
                LocalAvatar.isLocalAvatar = false;
            }

            LocalAvatar = avatar;
            if (avatar != null)
            {
                avatar.isLocalAvatar = true;
            }
        }

        internal void RemoveAvatar(int id)
        {
            AvatarController avatar = GetAvatar(id);
            if (avatar == null)
            {
                return;
            }

            avatarsById.Remove(id);
            avatars.Remove(avatar);
            if (avatar == LocalAvatar)
            {
                LocalAvatar = null;
            }

            avatar.Destroy();
        }

        internal void Update()
        {
            for (int i = 0; i < avatars.Count; i++)
            {
                avatars[i].Update();
            }
        }

        /// <summary>
        /// Removes every avatar, as the game ends.
        /// </summary>
        internal void Clear()
        {
            while (avatars.Count > 0)
            {
                RemoveAvatar(avatars[avatars.Count - 1].id);
            }
        }

        /// <summary>
        /// A weapon model for the item: from the pool, else loaded from the item's prefab, else an
        /// empty object (the prefabs are not always there).
        /// </summary>
        internal Weapon PopWeapon(int itemId)
        {
            Stack<Weapon> pool;
            if (weaponPool.TryGetValue(itemId, out pool))
            {
                while (pool.Count > 0)
                {
                    Weapon pooled = pool.Pop();
                    if (pooled != null)
                    {
                        return pooled;
                    }
                }
            }

            ItemData data = itemId >= 0 ? Settings.Instance.itemSettings.GetItem(itemId) : null;
            GameObject prefab = data != null ? Resources.Load<GameObject>(WeaponsPath + data.name) : null;
            GameObject instance = prefab != null ? Object.Instantiate(prefab) : new GameObject(data != null ? data.name : "Weapon");
            Weapon weapon = instance.GetComponent<Weapon>();
            if (weapon == null)
            {
                weapon = instance.AddComponent<Weapon>();
            }

            if (weapon.bulletSpawn == null)
            {
                weapon.bulletSpawn = weapon.transform;
            }

            if (weapon.shellSpawn == null)
            {
                weapon.shellSpawn = weapon.transform;
            }

            weapon.ItemId = itemId;
            return weapon;
        }

        /// <summary>
        /// Puts a weapon model back into the pool, hidden.
        /// </summary>
        internal void PushWeapon(Weapon weapon)
        {
            if (weapon == null)
            {
                return;
            }

            weapon.transform.SetParent(null, false);
            weapon.gameObject.SetActive(false);
            Stack<Weapon> pool;
            if (!weaponPool.TryGetValue(weapon.ItemId, out pool))
            {
                pool = new Stack<Weapon>();
                weaponPool[weapon.ItemId] = pool;
            }

            pool.Push(weapon);
        }

        /// <summary>
        /// Casts a ray against the avatars' hit spheres only; hitObject is the sphere hit.
        /// </summary>
        internal bool RaycastAvatarSphere(Vector3 origin, Vector3 direction, out RaycastHit hit, out GameObject hitObject,
            float range)
        {
            if (Physics.Raycast(origin, direction, out hit, range, AvatarController.playerHitLayerMask))
            {
                hitObject = hit.collider != null ? hit.collider.gameObject : null;
                return hitObject != null;
            }

            hitObject = null;
            return false;
        }

        /// <summary>
        /// Whether the object hit belongs to a living avatar other than the shooter. With
        /// applyDamage the hit is requested through the game's rules (for a player or a bot);
        /// damage is the amount after the hit (zero when a finishing victim is immune).
        /// </summary>
        internal bool CheckHitAvatar(GameObject hitObject, int shooterId, int weaponId, ref float damage, bool isCritical,
            out AvatarController target, bool isMelee, bool applyDamage)
        {
            target = FindAvatar(hitObject);
            if (target == null || target.id == shooterId || target.CurrentState == AvatarController.State.Dead)
            {
                target = null;
                return false;
            }

            if (!applyDamage)
            {
                return true;
            }

            if (target.CurrentState == AvatarController.State.Finishing)
            {
                damage = 0f;
                return true;
            }

            if (target.IsBot)
            {
                gameManager.RequestHitBot(target.id, shooterId, weaponId, (int)damage, isMelee ? 100 : 0, false);
            }
            else
            {
                gameManager.RequestHitPlayer(shooterId, target.id, weaponId, (int)damage, false);
            }

            return true;
        }

        /// <summary>
        /// Whether a living avatar that is firing stands within the radius; attacker is the
        /// nearest such one.
        /// </summary>
        internal bool CheckAttackingAvatar(Vector3 position, float radius, out AvatarController attacker)
        {
            attacker = null;
            float best = radius * radius;
            foreach (AvatarController avatar in avatars)
            {
                if (avatar.CurrentState == AvatarController.State.Dead ||
                    (avatar.Buttons & (Buttons.Fire | Buttons.Melee)) == 0)
                {
                    continue;
                }

                float distance = (avatar.character.transform.position - position).sqrMagnitude;
                if (distance <= best)
                {
                    best = distance;
                    attacker = avatar;
                }
            }

            return attacker != null;
        }

        private AvatarController FindAvatar(GameObject hitObject)
        {
            if (hitObject == null)
            {
                return null;
            }

            Character character = hitObject.GetComponentInParent<Character>();
            return character != null ? character.avatar : null;
        }
    }
}
