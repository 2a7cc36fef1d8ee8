/*
 * Replays an Animation component's default clip at random intervals: first after startDelay, then
 * every delayMin to delayMax seconds. Each player registers with the shared
 * BlickAnimationPlayerController in Awake and unregisters on destroy, so enabling one player can
 * restart the start delay of every registered player.
 */
using UnityEngine;

namespace Client.MainMenu.UI
{
    [RequireComponent(typeof(Animation))]
    public class BlickAnimationPlayer : MonoBehaviour
    {
        [SerializeField]
        float startDelay = 3f;

        [SerializeField]
        float delayMin = 5f;
        [SerializeField]
        float delayMax = 10f;

        [SerializeField]
        float animSpeed = 1f;

        [SerializeField]
        bool controlledByController = true;
        [SerializeField]
        bool resetAllOnEnable = true;

        Animation anim;
        AnimationState animState;
        float nextPlayTime;

        /// <summary>
        /// Sets the start delay instead of delayMin and delayMax, when player is shown from the menu for example.
        /// </summary>
        public void Reset()
        {
            // Players with controlledByController off keep their current schedule when the
            // controller resets timers.
            if (!controlledByController)
                return;

            nextPlayTime = Time.time + startDelay;
        }


        void Awake()
        {
            BlickAnimationPlayerController.Instance.AddPlayer(this);
        }

        void Start()
        {
            anim = GetComponent<Animation>();

            nextPlayTime = Time.time + startDelay;
            // Caches the default clip's state so Update can set its speed before each replay.
            animState = anim[anim.clip.name];
        }

        void Update()
        {
            if (Time.time > nextPlayTime)
            {
                animState.speed = animSpeed;
                anim.Rewind();
                anim.Play();

                nextPlayTime = Time.time + Random.Range(delayMin, delayMax);
            }
        }

        void OnEnable()
        {
            // On the first enable this runs before Start, so anim is still null and only the timer
            // reset happens; later enables play the clip with its time set to the end.
            if(resetAllOnEnable)
                BlickAnimationPlayerController.Instance.ResetTimers();

            if (anim != null)
            {
                anim.Play();
                animState.normalizedTime = 1f;
            }
        }

        void OnDestroy()
        {
            BlickAnimationPlayerController.Instance.RemovePlayer(this);
        }
    }
}
