using Client.Game.Items;
using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// The one place that drives a character's Animator: it turns the avatar's states, movement,
    /// weapon and shots into the controller's parameters (AnimatorHashes).
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class CharacterAnimatorFacade : MonoBehaviour
    {
        /// <summary>
        /// Values of the controller's State parameter.
        /// </summary>
        private enum AnimState
        {
            Foot,
            InVehicle,
            UsingConsumable,
            Stun,
            Death,
            Parachute,
            Knee,
            Finishing
        }

        private Animator animator;

        internal bool Enabled
        {
            set { Animator.enabled = value; }
        }

        internal bool ApplyRootMotion
        {
            set { Animator.applyRootMotion = value; }
        }

        /// <summary>
        /// The speed at which the run animation plays at its normal rate.
        /// </summary>
        internal float MaxVelocity
        {
            set { Animator.SetFloat(AnimatorHashes.MoveAnimMultiplier, value); }
        }

        internal AvatarController.WeaponState WeaponState
        {
            set
            {
                Animator.SetInteger(AnimatorHashes.WeaponState, (int)value);
                Animator.SetTrigger(AnimatorHashes.ApplyWeaponState);
            }
        }

        private Animator Animator
        {
            get
            {
                if (animator == null)
                {
                    animator = GetComponent<Animator>();
                    if (animator == null)
                    {
                        animator = gameObject.AddComponent<Animator>();
                    }
                }

                return animator;
            }
        }

        /// <summary>
        /// Sets the rates of the moves that depend on the avatar's attributes: the run, the weapon
        /// preparation and disarmament (seconds) and the rise from the knees (seconds).
        /// </summary>
        internal void Configure(float velocity, float preparationTime, float disarmamentTime, float riseFromKneeTime)
        {
            MaxVelocity = velocity;
            Animator.SetFloat(AnimatorHashes.EquipTimeMult, preparationTime > 0f ? 1f / preparationTime : 1f);
            Animator.SetFloat(AnimatorHashes.UnequipTimeMult, disarmamentTime > 0f ? 1f / disarmamentTime : 1f);
            Animator.SetFloat(AnimatorHashes.RiseFromKneeTimeMult, riseFromKneeTime > 0f ? 1f / riseFromKneeTime : 1f);
        }

        /// <summary>
        /// The movement relative to the look direction, each from -1 to 1.
        /// </summary>
        internal void SetMovement(float forward, float right)
        {
            Animator.SetFloat(AnimatorHashes.DotProductForward, forward);
            Animator.SetFloat(AnimatorHashes.DotProductRight, right);
        }

        internal void SetFootState(bool crouch)
        {
            SetState(AnimState.Foot);
            Animator.SetBool(AnimatorHashes.Crouch, crouch);
        }

        internal void SetInVehicleState()
        {
            SetState(AnimState.InVehicle);
        }

        internal void SetUsingConsumableState(ConsumableAnimationType type)
        {
            SetState(AnimState.UsingConsumable);
            Animator.SetInteger(AnimatorHashes.Skill, (int)type);
        }

        internal void SetStunState()
        {
            SetState(AnimState.Stun);
        }

        internal void SetDeathState()
        {
            SetState(AnimState.Death);
        }

        internal void SetParachute()
        {
            SetState(AnimState.Parachute);
        }

        internal void SetKneeState()
        {
            SetState(AnimState.Knee);
        }

        internal void SetFinishingState()
        {
            SetState(AnimState.Finishing);
        }

        internal void SetWeaponType(WeaponType weaponType)
        {
            Animator.SetInteger(AnimatorHashes.WeaponType, (int)weaponType);
        }

        /// <summary>
        /// The weapon of a finishing animation.
        /// </summary>
        internal void SetWeaponType(FinishingAnimWeapon weaponType)
        {
            Animator.SetInteger(AnimatorHashes.FinishingAnimNum, (int)weaponType);
        }

        internal void PlayShot()
        {
            Animator.SetTrigger(AnimatorHashes.Shoot);
        }

        /// <summary>
        /// Starts the finishing animation of the killer or the victim, for the killer's character
        /// and weapon (or the universal one), at the given speed.
        /// </summary>
        internal void PlayFinishAnim(bool isKiller, CharacterType killerType, FinishingAnimWeapon weapon, float speed,
            bool universal)
        {
            SetState(AnimState.Finishing);
            Animator.SetInteger(AnimatorHashes.FinishingAnimNum, universal ? -1 : (int)killerType * 16 + (int)weapon);
            Animator.SetFloat(AnimatorHashes.FinishingSpeed, speed);
            Animator.SetTrigger(isKiller ? AnimatorHashes.FinishingKillerTrigger : AnimatorHashes.FinishingVictimTrigger);
        }

        private void SetState(AnimState state)
        {
            Animator.SetInteger(AnimatorHashes.State, (int)state);
        }
    }
}
