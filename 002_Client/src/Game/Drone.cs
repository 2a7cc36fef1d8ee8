using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// The drone that follows its owner's character; it shows its active look while the drone
    /// buff is on.
    /// </summary>
    public class Drone : MonoBehaviour
    {
        [SerializeField] private Vector3 offset = new Vector3(0.8f, 2.2f, -0.4f);
        [SerializeField] private float followSpeed = 6f;
        [SerializeField] private GameObject activeEffect;

        internal Character owner;

        internal bool IsDroneActive
        {
            set
            {
                if (activeEffect != null)
                {
                    activeEffect.SetActive(value);
                }
            }
        }

        private void LateUpdate()
        {
            if (owner == null)
            {
                return;
            }

            Vector3 target = owner.transform.position + owner.transform.rotation * offset;
            transform.position = Vector3.Lerp(transform.position, target, Mathf.Clamp01(followSpeed * Time.deltaTime));
        }
    }
}
