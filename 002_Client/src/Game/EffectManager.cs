using System.Collections.Generic;
using Client.Game.Buffs;
using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// The game's visual effects: particle effects emitted at a point or along a line, the
    /// buff effects kept in pools by buff type, one-shot effects by name, and the floating
    /// damage and heal labels. Effects are loaded from Resources/Prefabs/Effects; a missing
    /// prefab emits nothing.
    /// </summary>
    internal class EffectManager
    {
        internal enum EffectType
        {
            None,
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

        /// <summary>
        /// A floating label: the text shown, where, and when it disappears.
        /// </summary>
        internal struct Label
        {
            public string text;
            public Vector3 position;
            public Color color;
            public float endTime;
        }

        private const float LabelTime = 1f;

        private readonly Dictionary<BuffType, Stack<Effect>> buffEffectPools = new Dictionary<BuffType, Stack<Effect>>();
        private readonly List<Label> labels = new List<Label>();

        /// <summary>
        /// The labels still shown.
        /// </summary>
        internal IList<Label> Labels
        {
            get
            {
                labels.RemoveAll(l => l.endTime < Time.time);
                return labels;
            }
        }

        internal void Emit(EffectType type, Vector3 position, Quaternion rotation, int count)
        {
            Spawn("Prefabs/Effects/" + type, position, rotation, LabelTime);
        }

        /// <summary>
        /// A line effect (a tracer) from one point toward another, over the given distance.
        /// </summary>
        internal void Emit(EffectType type, Vector3 from, Vector3 to, int count, float distance)
        {
            Vector3 direction = to - from;
            Quaternion rotation = direction.sqrMagnitude > 0f ? Quaternion.LookRotation(direction) : Quaternion.identity;
            Transform effect = Spawn("Prefabs/Effects/" + type, from, rotation, LabelTime);
            if (effect != null)
            {
                effect.localScale = new Vector3(1f, 1f, distance);
            }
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

            Spawn("Prefabs/Effects/Impacts/" + name, position, rotation, LabelTime);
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
        /// A damage label at the victim, red for a critical hit.
        /// </summary>
        internal void CreateDamageLabel(Vector3 from, Vector3 to, int damage, bool isCritical)
        {
            AddLabel(damage.ToString(), to, isCritical ? Color.red : Color.white);
        }

        internal void CreateHealingLabel(Vector3 position, int amount)
        {
            AddLabel("+" + amount, position, Color.green);
        }

        /// <summary>
        /// The label of a damage-over-time tick (bleed, burn).
        /// </summary>
        internal void CreateDotLabel(Vector3 position, int amount)
        {
            AddLabel(amount.ToString(), position, Color.yellow);
        }

        private void AddLabel(string text, Vector3 position, Color color)
        {
            labels.Add(new Label { text = text, position = position, color = color, endTime = Time.time + LabelTime });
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
