/*
 * Plays a set of particle systems while easing their scale from startScale to finalScale, then
 * stops them once the easing is nearly done. Play restarts progress at 0 and Update advances it
 * each frame; a progress of -1 marks the effect as idle.
 */
namespace Client.MainMenu.UI
{
    using UnityEngine;

    internal class ParticleController : MonoBehaviour
    {
        [SerializeField] private ParticleSystem[] particleSystems;
        public bool playOnEnable;
        public float speed = 5f;
        public float startScale = 1;
        public float finalScale = 1;
        private float progress;

        public bool IsPlaying { get { return progress != -1; } }


        public void Play()
        {
            SetActive(true);
            this.progress = 0;
        }
        private void Update()
        {
            if (!IsPlaying)
                return;
            // Each frame closes a share deltaTime*speed of the remaining gap to 1; with speed 5 at
            // 60 fps that is about 8% per frame, so progress never reaches 1 exactly and a 0.975
            // cutoff ends the effect.
            progress = Mathf.Lerp(progress, 1, Time.deltaTime * speed);
            float scale = Mathf.Lerp(startScale, finalScale, progress);
            SetScale(scale);
            if (progress >= 0.975f)
            {
                this.progress = -1;
                SetActive(false);
            }
        }

        private void SetScale(float scale)
        {
            foreach (ParticleSystem ps in particleSystems)
                ps.transform.localScale = new Vector3(scale, scale, scale);
        }

        private void SetActive(bool val)
        {
            // The game object is switched on only when playing; stopping halts the particles but
            // leaves the object active.
            if (val && !gameObject.activeSelf)
                gameObject.SetActive(true);
            foreach (ParticleSystem ps in particleSystems)
                if (val)
                    ps.Play(true);
                else
                    ps.Stop(true);
        }

        void OnEnable()
        {
            if (playOnEnable)
                Play();
        }
    }
}
