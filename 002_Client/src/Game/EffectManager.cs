using System.Collections.Generic;
using Client.Game.Buffs;
using TMPro;
using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// The game's visual effects: particle effects emitted at a point or along a line, the
    /// buff effects kept in pools by buff type, one-shot effects by name, and the floating
    /// damage and heal labels. Effects are loaded from Resources/Prefabs/Effects; a missing
    /// prefab shows nothing.
    /// </summary>
    internal class EffectManager
    {
        internal enum EffectType
        {
            Concrete,
            Dust,
            ShieldHit,
            ShieldHitGlow,
            Tracer,
            TracerGlow,
            Muzzle,
            Shell
        }

        /// <summary>
        /// An effect taken from a pool: its object, its particle systems and its sound.
        /// </summary>
        internal struct Effect
        {
            public Transform transform;
            public ParticleSystem[] particleSystems;
            public AudioSource audioSource;
        }

        private const float EffectTime = 1f;

        private readonly Dictionary<BuffType, Stack<Effect>> buffEffectPools = new Dictionary<BuffType, Stack<Effect>>();

        /// <summary>
        /// An effect at the point, its particle systems emitting count particles.
        /// </summary>
        internal void Emit(EffectType type, Vector3 position, Quaternion rotation, int count)
        {
            EmitParticles(Spawn("Prefabs/Effects/" + type, position, rotation, EffectTime), count);
        }

        /// <summary>
        /// A line effect (a tracer) from one point toward another, over the given distance.
        /// </summary>
        internal void Emit(EffectType type, Vector3 from, Vector3 to, int count, float distance)
        {
            Vector3 direction = to - from;
            Quaternion rotation = direction.sqrMagnitude > 0f ? Quaternion.LookRotation(direction) : Quaternion.identity;
            Transform effect = Spawn("Prefabs/Effects/" + type, from, rotation, EffectTime);
            if (effect != null)
            {
                effect.localScale = new Vector3(1f, 1f, distance);
            }

            EmitParticles(effect, count);
        }

        /// <summary>
        /// An impact effect by surface name (a physic material's name, "Meat").
        /// </summary>
        internal void EmitFromPool(string name, Vector3 position, Quaternion rotation)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            Spawn("Prefabs/Effects/Impacts/" + name, position, rotation, EffectTime);
        }

        /// <summary>
        /// Takes the effect of a buff from its pool, or loads a new one.
        /// </summary>
        internal void PopEffect(BuffType type, out Transform transform, out ParticleSystem[] particleSystems,
            out AudioSource audioSource)
        {
            Stack<Effect> pool;
            if (buffEffectPools.TryGetValue(type, out pool) && pool.Count > 0)
            {
                Effect effect = pool.Pop();
                transform = effect.transform;
                particleSystems = effect.particleSystems;
                audioSource = effect.audioSource;
                return;
            }

            transform = null;
            particleSystems = null;
            audioSource = null;
            GameObject prefab = Resources.Load<GameObject>("Prefabs/Effects/Buffs/" + type);
            if (prefab == null)
            {
                return;
            }

            GameObject instance = Object.Instantiate(prefab);
            transform = instance.transform;
            particleSystems = instance.GetComponentsInChildren<ParticleSystem>();
            audioSource = instance.GetComponent<AudioSource>();
        }

        /// <summary>
        /// Puts a buff's effect back into its pool, hidden.
        /// </summary>
        internal void PushEffect(BuffType type, Transform transform, ParticleSystem[] particleSystems, AudioSource audioSource)
        {
            if (transform == null)
            {
                return;
            }

            transform.SetParent(null, false);
            transform.gameObject.SetActive(false);
            Stack<Effect> pool;
            if (!buffEffectPools.TryGetValue(type, out pool))
            {
                pool = new Stack<Effect>();
                buffEffectPools[type] = pool;
            }

            pool.Push(new Effect { transform = transform, particleSystems = particleSystems, audioSource = audioSource });
        }

        /// <summary>
        /// A named effect under the parent, destroyed after lifetime seconds (kept when negative).
        /// </summary>
        internal Transform CreateEffect(string name, Transform parent, float lifetime)
        {
            GameObject prefab = Resources.Load<GameObject>("Prefabs/Effects/" + name);
            if (prefab == null)
            {
                Debug.LogWarning("No effect " + name);
                return null;
            }

            return Attach(prefab, parent, lifetime);
        }

        /// <summary>
        /// As CreateEffect, but quiet when there is no such effect.
        /// </summary>
        internal Transform TryCreateEffect(string name, Transform parent, float lifetime)
        {
            GameObject prefab = Resources.Load<GameObject>("Prefabs/Effects/" + name);
            return prefab == null ? null : Attach(prefab, parent, lifetime);
        }

        internal void CreateVehicleExplosion(Vector3 position, Quaternion rotation)
        {
            Spawn("Prefabs/Effects/VehicleExplosion", position, rotation, 5f);
        }

        /// <summary>
        /// A damage label at the victim (the critical one for a critical hit), flying away from
        /// the shooter.
        /// </summary>
        internal void CreateDamageLabel(Vector3 from, Vector3 to, int damage, bool isCritical)
        {
            Vector3 away = to - from;
            away.y = 0f;
            CreateLabel(isCritical ? "CriticalDamage" : "Damage", "-" + damage, to,
                away.sqrMagnitude > 0f ? Quaternion.LookRotation(away) : Quaternion.identity);
        }

        internal void CreateHealingLabel(Vector3 position, int amount)
        {
            CreateLabel("Heal", "+" + amount, position, Quaternion.identity);
        }

        /// <summary>
        /// The label of a damage-over-time tick (bleed, burn, the zone).
        /// </summary>
        internal void CreateDotLabel(Vector3 position, int amount)
        {
            CreateLabel("Dot", "-" + amount, position, Quaternion.identity);
        }

        /// <summary>
        /// A floating label of the kind (Resources/Prefabs/Effects/Labels) showing the text.
        /// </summary>
        private static void CreateLabel(string kind, string text, Vector3 position, Quaternion rotation)
        {
            Transform label = Spawn("Prefabs/Effects/Labels/" + kind, position, rotation, EffectTime);
            if (label != null)
            {
                label.GetComponentInChildren<TMP_Text>().text = text;
            }
        }

        private static void EmitParticles(Transform effect, int count)
        {
            if (effect == null)
            {
                return;
            }

            foreach (ParticleSystem particles in effect.GetComponentsInChildren<ParticleSystem>())
            {
                particles.Emit(count);
            }
        }

        private static Transform Spawn(string path, Vector3 position, Quaternion rotation, float lifetime)
        {
            GameObject prefab = Resources.Load<GameObject>(path);
            if (prefab == null)
            {
                return null;
            }

            GameObject instance = Object.Instantiate(prefab, position, rotation);
            Object.Destroy(instance, lifetime);
            return instance.transform;
        }

        private static Transform Attach(GameObject prefab, Transform parent, float lifetime)
        {
            GameObject instance = Object.Instantiate(prefab, parent, false);
            if (lifetime >= 0f)
            {
                Object.Destroy(instance, lifetime);
            }

            return instance.transform;
        }
    }
}
