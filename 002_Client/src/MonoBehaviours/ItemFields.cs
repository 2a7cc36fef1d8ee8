using System;
using Client.Game;
using Client.Game.Attributes;
using Client.Game.Buffs;
using Client.Game.Items;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// The fields of an item of the settings file, of every kind of item at once: the engine
    /// cannot read items (engine objects) inline, so the file holds these and ItemSettings copies
    /// the ones that the item's class has (same name, same type) onto a new item.
    /// </summary>
    [Serializable]
    public class ItemFields
    {
        public string name;
        public SlotType slot;
        public Rarity rarity;
        public BuffType buff;
        public int buffTicks;
        public float buffPeriod;
        public float buffAmount;
        public float buffMaxAmount;
        public AttributeValue[] baseAttributeValues = new AttributeValue[0];
        public AttributeValue[] relativeModifiers = new AttributeValue[0];
        public AttributeValue[] absoluteModifiers = new AttributeValue[0];

        public WeaponType weaponType;
        public FireMode fireMode;
        public FinishingAnimWeapon finishingWeaponType;
        public float shotStealthPointDecrease;
        public float reloadStealthPointDecrease;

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

        public PassiveSkill.Condition condition;
        public PassiveSkill.Action action;
        public LocalBuffType localBuffType;

        public string skill;
        public float relativeDamage = 1f;
        public float damage;
        public float critChance;
        public float range;
        public float cooldown;
    }
}
