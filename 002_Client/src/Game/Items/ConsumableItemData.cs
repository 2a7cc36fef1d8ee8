using UnityEngine;

namespace Client.Game.Items
{
    /// <summary>
    /// A consumable or skill item: how it is aimed and used (Time seconds to use, Cooldown
    /// between uses), what it does where it lands (effect, radius, health change, duration),
    /// what its use costs in stealth, and whether it can be used while stunned (IgnoreStun).
    /// </summary>
    public class ConsumableItemData : ItemData
    {
        public ConsumableEffect effect;
        public ConsumableTarget target;
        public ConsumableAnimationType animationType;
        public float Time;
        public float Cooldown;
        public float DelayAfterUsage;
        public float EffectDuration;
        public float EffectHealth;
        public float EffectRadius;
        public float ReachDistance;
        public bool Projectile;
        public bool Interruptible;
        public bool IgnoreStun;
        public bool Dash;
        public bool Roll;
        public bool Skill;
        public bool resetWeaponState;
        public bool showEnemyDirectionLine;
        public bool usageNoiseInStealthMode;
        public float usageStealthPointDecrease;
        public AudioClip usageAudioClip;
    }
}
