/*
 * Computes Animator parameter and state hashes once, on first use of the static class, so callers
 * can pass these ints to Animator methods instead of strings.
 */
using UnityEngine;

namespace Client.Game
{
    public static class AnimatorHashes
    {
        public static readonly int State = Animator.StringToHash("State");
        public static readonly int DotProductForward = Animator.StringToHash("DotProductForward");
        public static readonly int DotProductRight = Animator.StringToHash("DotProductRight");
        public static readonly int Crouch = Animator.StringToHash("Crouch");
        /// <summary>
        /// The field name differs from its string. The string must match the name in the Animator
        /// controller, while the field can be renamed freely.
        /// </summary>
        public static readonly int WeaponType = Animator.StringToHash("Weapon_Tip");
        public static readonly int Shoot = Animator.StringToHash("Shoot");
        public static readonly int ShootSpeed = Animator.StringToHash("ShootSpeed");
        public static readonly int Skill = Animator.StringToHash("Skill");
        public static readonly int Equip = Animator.StringToHash("Equip");
        public static readonly int UnEquip = Animator.StringToHash("UnEquip");
        public static readonly int ConsumableSpeedMultiplier = Animator.StringToHash("ConsumableSpeedMultiplier");
        /// <summary>
        /// These two fields also use short strings that differ from their names.
        /// </summary>
        public static readonly int GrenadeTriggerAnim = Animator.StringToHash("Grenade");
        public static readonly int RPGAnim = Animator.StringToHash("RPG");
        public static readonly int EquipTimeMult = Animator.StringToHash("EquipTimeMult");
        public static readonly int UnequipTimeMult = Animator.StringToHash("UnequipTimeMult");
        public static readonly int RiseFromKneeTimeMult = Animator.StringToHash("RiseFromKneeTimeMult");

        /// <summary>
        /// Skill triggers are hashed exactly as spelled here, so each string must match the
        /// controller's parameter name character for character.
        /// </summary>
        public static readonly int EathquakeSkillTrigger = Animator.StringToHash("EathquakeSkillTrigger");
        public static readonly int BerserkSkillTrigger = Animator.StringToHash("BerserkSkillTrigger");
        public static readonly int InvisibilitySkillTrigger = Animator.StringToHash("InvisibilitySkillTrigger");
        public static readonly int MoveAnimMultiplier = Animator.StringToHash("MoveAnimMultiplier");
        public static readonly int BoulderSkillTrigger = Animator.StringToHash("BoulderSkillTrigger");
        public static readonly int BowSkillTrigger = Animator.StringToHash("BowSkillTrigger");
        public static readonly int ShotSkillTrigger = Animator.StringToHash("ShotSkillTrigger");
        public static readonly int DefenceModeSkillTrigger = Animator.StringToHash("DefenceModeSkillTrigger");

        /// <summary>
        /// RunningState, WeaponState and ApplyWeaponState are hashed from identical field and
        /// string names.
        /// </summary>
        public static readonly int RunningState = Animator.StringToHash("RunningState");
        public static readonly int WeaponState = Animator.StringToHash("WeaponState");
        public static readonly int ApplyWeaponState = Animator.StringToHash("ApplyWeaponState");

        /// <summary>
        /// Finishing-move parameters, covering the animation number, separate killer and victim
        /// triggers, and a speed.
        /// </summary>
        public static readonly int FinishingAnimNum = Animator.StringToHash("FinishingAnimNum");
        public static readonly int FinishingKillerTrigger = Animator.StringToHash("FinishingKiller");
        public static readonly int FinishingVictimTrigger = Animator.StringToHash("FinishingVictim");
        public static readonly int FinishingSpeed = Animator.StringToHash("FinishingSpeed");

        /// <summary>
        /// Both UI poses are hashed from the short names Ui_01 and Ui_02, which are unrelated to
        /// the field names.
        /// </summary>
        public static readonly int InspectionPoseUI = Animator.StringToHash("Ui_01");
        public static readonly int PreparationPoseUI = Animator.StringToHash("Ui_02");
        public static readonly int UnlockedPoseUI = Animator.StringToHash("UnlockedPoseUI");
      
    }
}
