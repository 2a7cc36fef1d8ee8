using UnityEngine;

namespace Client.MainMenu
{
    /// <summary>
    /// The menu scene's camera: it glides to the view of the character (optionally moved by an
    /// offset for a close-up) or to the view of the chest.
    /// </summary>
    public class MenuCamera : MonoBehaviour
    {
        [SerializeField]
        private Transform characterView;
        [SerializeField]
        private Transform chestView;
        [SerializeField]
        private float speed = 3f;

        private Vector3 targetPosition;
        private Quaternion targetRotation;

        public void LookAtCharacter(bool closeUp, Vector3 closeUpOffset)
        {
            SetTarget(characterView, closeUp ? closeUpOffset : Vector3.zero);
        }

        public void LookAtChest()
        {
            SetTarget(chestView, Vector3.zero);
        }

        private void Awake()
        {
            targetPosition = transform.position;
            targetRotation = transform.rotation;
        }

        private void SetTarget(Transform view, Vector3 offset)
        {
            // Without a view point set in the scene the camera stays where it is.
            if (view == null)
                return;
            targetPosition = view.position + offset;
            targetRotation = view.rotation;
        }

        private void Update()
        {
            float t = Mathf.Clamp01(Time.deltaTime * speed);
            transform.position = Vector3.Lerp(transform.position, targetPosition, t);
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, t);
        }
    }
}
